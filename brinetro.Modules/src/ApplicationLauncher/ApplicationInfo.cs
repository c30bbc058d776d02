using System.Diagnostics;

namespace brinetro.Modules.ApplicationLauncher
{
   /// <summary>
   /// A startup application: its path, its process once launched, its status and how often in a
   /// row it has not answered.
   /// </summary>
   class ApplicationInfo
   {
      public enum Status
      {
         NOT_SET,
         STARTED,
         START_FAILED,
         RUNNING,
         STOPPED,
         WAITING_FOR_RESPONSE,
         NOT_RESPONDING
      }

      /// <summary>
      /// Queries without an answer that are tolerated before the application counts as not responding.
      /// </summary>
      public const int MAXIMUM_NUMBER_OF_RETRIES_ALLOWED = 3;

      private string path;
      private Process applicationProcess;
      private Status applicationStatus;
      private int retryCounter = 0;

      public ApplicationInfo(Process applicationProcess, Status applicationStatus, string path)
      {
         this.applicationProcess = applicationProcess;
         this.applicationStatus = applicationStatus;
         this.path = path;
      }

      public string Path
      {
         get { return path; }
      }

      public Process ApplicationProcess
      {
         get { return applicationProcess; }
         set { applicationProcess = value; }
      }

      public Status ApplicationStatus
      {
         get { return applicationStatus; }
         set { applicationStatus = value; }
      }

      public int RetryCounter
      {
         get { return retryCounter; }
         set { retryCounter = value; }
      }
   }
}
