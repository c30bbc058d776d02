using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Iala.Config
{
    /// <summary>
    /// Manual tuning of the beacon channel (frequency and transmission rate); the channel editor
    /// does the work with the limits the Iala configuration menu hands in.
    /// </summary>
    public class ManualTune : ChannelEditorMenu
    {
        public ManualTune(MmiMenu previousForm, string name, Configuration config)
            : base(previousForm, name, config)
        {
        }
    }
}
