using System;
using IXMETRA;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Mmi.Iala.Config
{
	/// <summary>
	/// Summary description for StationSelectionCommand.
    /// 1. Gets the channel that the user has chosen.
    /// 2. Checks to see if it is the same as the current channel
    /// 4. If not sends update.
    /// 5. Create a  checking callback
	/// </summary>
	public class StationSelectionCommand : Command
    {
        //Identification
        public const int Ident = 304;

        //Properties
        private IChannel channelUpdate;

        public StationSelectionCommand(IXMETRA.Timer _timer, IChannel _channelUpdate)
            : base(StationSelectionCommand.Ident, _timer)
        {
            this.channelUpdate = _channelUpdate;
        }
        
        /// <summary>
        /// Success is only detected by comparing reference station UIDs. No failure or timeout is
        /// raised here, so the command stays Waiting until they match.
        /// </summary>
        protected override void CheckState()
        {
            //im sure there is a better way but how do you check state from api
            //no api - id, freq or unqiue device ids
            bool commandCompleted = false;
            IStation s = null;
            try
            {
                // Reading the active channel can throw while the board is in an invalid state.
                // That counts as not matched yet and the next poll tries again.
                s = IalaDriver.Instance.Proxy.ActiveChannel.ReferenceStation;
            }
            catch (Exception)
            {
                // Has to be protected while the AC board is flashed since, from API it is in a invalid state 
                // Although it shouldn't get here as there is a get command first so the reciever should force a 
                //line update if it hasnt any reseting the temp packet.
            }

            if (s != null)
            {
                // UIDs are compared case-insensitively.
                if (String.Compare(s.UID, this.channelUpdate.ReferenceStation.UID, true) == 0)
                {
                    commandCompleted = true;
                }
            }

            if (commandCompleted)
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The update is sent before polling starts; each poll only checks whether it has taken
            // effect.
            IalaDriver.Instance.Proxy.UpdateChannel(this.channelUpdate);

            // This repeat drives CheckState until OnComplete removes it.
            timer.AddRepeat(1000, 1000, HandleCheckRepeater);
        }

        private void HandleCheckRepeater(object sender, EventArgs args)
        {
            CheckState();
        }

        protected override void OnComplete()
        {
            // After completing, the command removes itself from the manager and stops its timer,
            // so no further checks run.
            base.OnComplete();
            
            //remove from command manager there isnt a repeat from the event so not an infinite loop
            CommandManager.Instance.Remove(this);
            timer.Remove(HandleCheckRepeater); 
        }
	}
}
