/*
 * Holds three save switches; the first two default to true, the third to false.
 */
namespace DorraVex.Core.Entities
{
    public class EntitySaveConfig {
        public bool ValidateRequired { get; set; } = true;
        public bool SetColumnDefValue { get; set; } = true;
        public bool SetForceBackgroundMode { get; set; }
    }
}
