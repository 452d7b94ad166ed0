namespace GalnoTor
{
    /// <summary>
    /// One "{command:channel-val}" entry of a preset string.
    /// </summary>
    public class preset
    {
        public string command;
        public string channel;
        public string val;
    }
}
