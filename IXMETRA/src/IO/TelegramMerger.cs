/*
 * Fans telegrams between one merged channel and many channel devices. Each registered Actor
 * forwards its device's received telegrams into the merger's TelegramReceived event. The merger
 * handles its own TelegramSent event by sending the telegram on to every actor's device.
 */
using System.Collections.Generic;

namespace IXMETRA.IO
{
    public class TelegramMerger : TelegramDevice, ITelegramActorFactory
    {
        class Actor : ITelegramActor
        {
            private TelegramMerger merger;
            private int ident;
            private TelegramDevice device;

            public Actor(TelegramMerger _merger, int _ident, TelegramDevice _device)
            {
                merger = _merger;
                ident = _ident;
                device = _device;

                device.TelegramReceived += new TelegramHandler(ReceiveTelegram);
            }

            public void Shutdown()
            {
                device.TelegramReceived -= new TelegramHandler(ReceiveTelegram);
            }

            private void ReceiveTelegram(Telegram telegram)
            {
                merger.ReceiveTelegramFromChannel(telegram);
            }

            public int Ident { get { return ident; } }
            public TelegramDevice Device { get { return device; } }
        }

        public TelegramMerger()
        {
            actors = new List<Actor>();

            // Subscribing to its own TelegramSent means SendTelegram, inherited from
            // TelegramDevice, reaches the channels even when the merger has no device of its own.
            this.TelegramSent += new TelegramHandler(SendTelegramToChannels);
        }

        private void SendTelegramToChannels(Telegram telegram)
        {
            foreach (Actor actor in actors)
            {
                actor.Device.SendTelegram(telegram);
            }
        }

        private void ReceiveTelegramFromChannel(Telegram telegram)
        {
            this.PseudoTelegramReceived(telegram);
        }

        #region ITelegramActorFactory Members

        public ITelegramActor Create(int ident, TelegramDevice device)
        {
            // Creating the actor already subscribes it to the device's received telegrams.
            Actor actor = new Actor(this, ident, device);
            actors.Add(actor);
            return actor;
        }

        public void ActorRemoved(int ident)
        {
            foreach(Actor actor in actors)
            {
                if (actor.Ident == ident)
                {
                    // Returning right after Remove keeps the foreach from advancing over a
                    // modified list, which would throw; with duplicate idents only the first
                    // matching actor is removed.
                    actors.Remove(actor);
                    return;
                }
            }
        }

        #endregion

        private List<Actor> actors;
    }
}
