/*
 * A CommandQueue with no recipient, checking and resending at monitoringInterval.
 */
using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.Commands {
  public class CommandMonitor : CommandQueue {
    public CommandMonitor(TimeSpan monitoringInterval) :base(null,monitoringInterval) {
    }
  }
}
