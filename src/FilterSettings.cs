/*
 * Holds model names and six show flags, all starting false; no code here reads or changes them.
 */
using System.Collections.Generic;

namespace GarroTro
{
    public class FilterSettings
    {
        public List<string> _models = new List<string>();
        public bool showELRIVEL = false;
        public bool showRNet = false;
        public bool showErrored = false;
        public bool showOnline = false;
        public bool showWarning = false;
        public bool showHidden = false;

    }
}
