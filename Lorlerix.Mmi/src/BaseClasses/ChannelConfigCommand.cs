using System;
using System.Collections.Generic;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;
using IXMETRA;

namespace Lorlerix.Mmi.BaseClasses
{
    // ------------------------------------------------------------------------------------
    /// <summary>
    /// Contains all the properties of a generic command to edit the channel.
    /// </summary>
    // ------------------------------------------------------------------------------------
    public class ChannelConfigCommand : Command
    {
        // ---------------------------------------------------------------------------------
        /// <summary>
        /// Command Identifier
        /// </summary>
        // ---------------------------------------------------------------------------------
        public const Int32 Ident = 205;

        // ---------------------------------------------------------------------
        // Members
        // ---------------------------------------------------------------------
        private IChannel channelUpdate;
        private IChannelCollectionConfig channelCollection;

        // ---------------------------------------------------------------------
        // Constructors & Destructors
        // ---------------------------------------------------------------------
        #region Class implementation

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="_timer">Internal Timer</param>
        /// <param name="_channelUpdate">Requested channel settings</param>
        /// <param name="_channelCollection">Channel collection to update</param>
        // ------------------------------------------------------------------------------------
        public ChannelConfigCommand(Timer _timer, IChannel _channelUpdate, IChannelCollectionConfig _channelCollection)
            : base(ChannelConfigCommand.Ident, _timer)
        {
            // The collection is both where the update is sent and where its result is watched for.
            channelCollection = _channelCollection;
            channelUpdate = _channelUpdate;
        }

        #endregion

        #region Public Get/Set Methods.

        public IChannel Channel
        {
            get
            {
                return channelUpdate;
            }
        }

        #endregion

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Called when the specified channel is changed.
        /// </summary>
        /// <param name="index">Index</param>
        // ------------------------------------------------------------------------------------
        private void HandleChannelChanged(Int32 index)
        {
            // The changed index is ignored; the whole collection is searched again for the
            // requested ChannelID.
            CheckState();
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Check the state of the command
        /// </summary>
        // ------------------------------------------------------------------------------------
        protected override void CheckState()
        {
            Boolean success = false;

            // the request can add, delete or change a channel.
            Boolean isadd = false;
            Boolean isdel = false;
            // The extras flags are matched case-insensitively against "true"; "channeladd" wins if
            // both are set, so a request is never treated as both an add and a delete.
            if ((channelUpdate.ChannelExtras.Keys.Contains("channeladd")) &&
                (String.Compare(channelUpdate.ChannelExtras["channeladd"], "true", true) == 0))
            {
                isadd = true;
            }
            else 
	        if ((channelUpdate.ChannelExtras.Keys.Contains("channeldelete")) &&
                (String.Compare(channelUpdate.ChannelExtras["channeldelete"], "true", true) == 0))
            {
                isdel = true;
            }

            // Stays null when no channel in the collection has the requested ChannelID, which is
            // the success condition for a delete and a failure for an add or change.
            IChannel existingchannel = null;
            // find the channel
            for (int i = 0, no = channelCollection.ChannelCount; i < no; i++)
            {
                IChannel channel = channelCollection.GetChannel(i);
                if (channel.ChannelID == channelUpdate.ChannelID)
                {
                    existingchannel = channel;
                    break;
                }
            }

            // A delete succeeds only once the channel has gone from the collection, and an add
            // only once it has appeared; neither compares frequency or rate.
            if (isdel)
            {
                // make sure the channel is not there.
                if (existingchannel == null)
                {
                    success = true;
                } 
            }
            else if (isadd)
            {
                // make sure the channel is there.
                if (existingchannel != null)
                {
                    success = true;
                }

            }
            else
            {
                // A change succeeds only when both frequency and transmission rate match exactly;
                // if the device rounds either value, this branch stays false and the command keeps
                // waiting.
                success = false;
                // make sure the channel is what you want it to be.
                if ((existingchannel != null) && 
                    (existingchannel.Frequency == channelUpdate.Frequency) &&
                    (existingchannel.TransmissionRate == channelUpdate.TransmissionRate))
                {
                    success = true;

                }
            }

            // Did we successfully update the required changes?
            if (success == true)
            {
                // flag the command as successful.
                SetState(CommandState.Success);
                // On failure nothing happens here; the command stays in its current state and is
                // checked again on the next ChannelChanged event.
                OnComplete();
            }
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Start the command.
        /// </summary>
        // ------------------------------------------------------------------------------------
        protected override void OnStart()
        {
            // make sure we are ready
            base.OnStart();

            // watch the changes to the channel Collection.
            channelCollection.ChannelChanged += HandleChannelChanged;

            // request the change.
            channelCollection.UpdateChannel(channelUpdate);
            // Check our state.
            CheckState();
        }
        
        // ----------------------------------------------------------------------------------
        /// <summary>
        /// OnComplete.
        /// </summary>
        // ----------------------------------------------------------------------------------
        protected override void OnComplete()
        {
            // be complete.
            base.OnComplete();

            // Removing the command from the manager means a screen opened later will not find it
            // through CommandManager.Instance.Find.
            CommandManager.Instance.Remove(this);

            // Unsubscribing stops further collection changes from running CheckState, and so
            // OnComplete, again after success.
            channelCollection.ChannelChanged -= HandleChannelChanged;
        }
    }
}
