/*
 * Help screen whose text is the "Help" entry of the IALA help resource strings, shown through the
 * base help menu.
 */
namespace Lorlerix.Mmi.Iala
{
    using System.Resources;
    using Lorlerix.Mmi.BaseClasses;

    public class Help :
        HelpMenu
    {
        public Help(MmiMenu previousForm)
            : base(previousForm)
        {
            this.Resource = new ResourceManager("Lorlerix.MMI.Iala.Help.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.HelpMessage = this.LocaleGetString("Help");
        }
    }
}
