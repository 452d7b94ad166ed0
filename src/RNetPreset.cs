/*
 * Plain holder for one preset's name, model, text and MAC address.
 */
namespace GarroTro
{
    public class RNetPreset
    {
        public string presetName;
        public string presetModel;
        public string presetString;
        public string macaddr = "";
    }
}
