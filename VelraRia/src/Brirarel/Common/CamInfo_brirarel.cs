/*
 * Holds one server channel's description for a camera: the constructor sets ids, name and input
 * number, while state, enabled and PTZ flags start at defaults and are assigned afterwards.
 */
using Brirarel.Common;

namespace Brirarel.Common
{
    public class CamInfo_brirarel
    {
        public Guid Id { get; set; }
        public Guid RegistratorId { get; set; }
        public string Name { get; set; }
        public CameraState State { get; set; } = CameraState.IsNotActive;
        public bool Enabled { get; set; } = true;
        public bool IsPtz { get; set; } = false;
        public int Input { get; set; }


        public CamInfo_brirarel(string name, Guid id, int input, Guid registratorId)
        {
            Id = id;
            Name = name;
            Input = input; 
            RegistratorId = registratorId;
        }
    }
}
