/*
 * Drives the antenna LNA enable pin to a requested level as an asynchronous command. OnStart
 * writes the pin, then a repeating timer callback re-reads it through CheckState until the
 * readback matches. OnComplete stops the polling and stores the pin's actual level in the
 * settings. A failed pin write, or an InvalidOperationException while reading, ends the command as
 * Fail.
 */
using System;
using Lorlerix.API.Tools;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.GPIO;
using Lorlerix.API.Logging;

namespace Lorlerix.Mmi.Iala.Config
{
    public class AntennaVoltageCommand : Command
    {
        /// <summary>
        /// Identifier passed to the base command; menus use it to look up a running instance
        /// through CommandManager.Find.
        /// </summary>
        public const int Ident = 301;
        bool isOn;

        public AntennaVoltageCommand(IXMETRA.Timer _timer, bool _isOn) : base(Ident, _timer)
        {
            isOn = _isOn;
        }

        protected override void CheckState()
        {         
            try
            {
                // Success comes only when the readback equals the requested level; otherwise the
                // next timer tick checks again.
                if (GpioNativeMethods.SBX_LNA_EN == isOn)
                {
                    SetState(CommandState.Success);
                    OnComplete();
                }
            }
            catch (InvalidOperationException e)
            {
                EventLogger.TheEventLog.ReportEvent("SBX4", "Set antenna voltage failed", e.Message, EventType.Fatal);
                SetState(CommandState.Fail);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            GpioNativeMethods.PIN_LEVEL_ENUM pinLevel = (isOn ? GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI : GpioNativeMethods.PIN_LEVEL_ENUM.PIN_LOW);

            // A nonzero return from SetPinLevel counts as failure, and polling is then never
            // scheduled.
            if (GpioNativeMethods.SetPinLevel(GpioNativeMethods.LD5_NETNAME.SBX_LNA_EN, pinLevel) != 0)
            {
                EventLogger.TheEventLog.ReportEvent("SBX4", "Set antenna voltage failed", "Unable to set pin level", EventType.Fatal);
                SetState(CommandState.Fail);
                OnComplete();
            }
            else
                timer.AddRepeat(1000, 1000, HandleCheckRepeater);
        }

        void HandleCheckRepeater(object sender, EventArgs args)
        {
            CheckState();
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            // Any Fail state that reaches completion is logged with the "Timed out" detail.
            if (this.State == Command.CommandState.Fail)
                EventLogger.TheEventLog.ReportEvent("SBX4", "Set antenna voltage failed", "Timed out", EventType.Error);
            timer.Remove(HandleCheckRepeater);
            // Stores the pin's readback rather than the requested level, so the saved setting
            // matches the hardware even after a failure.
            Mmi.Configuration.Settings.Instance.MFAntennaVoltage = GpioNativeMethods.SBX_LNA_EN ? 
                                                                   GpioNativeMethods.PIN_LEVEL_ENUM.PIN_HI : 
                                                                   GpioNativeMethods.PIN_LEVEL_ENUM.PIN_LOW;
        }
    }
}
