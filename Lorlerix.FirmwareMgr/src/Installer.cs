/*
 * Runs an ordered set of transactions as one installation and rolls back what has already run if
 * one of them fails. Install passes each transaction to ExecuteTransaction, which sets the
 * installer as the transaction's context, runs it and turns any exception into a pass or fail
 * flag. A failure makes Install unwind every transaction started so far, newest first. Each step
 * reports through ReportProgress, which logs and raises ProgressUpdate, and Completed fires once
 * at the end with the overall Result.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
	public class Installer
	{
		private ProgressHandler _progressUpdate;
		private CompletionHandler _completed;

		public event ProgressHandler ProgressUpdate
		{
			add
			{
				this._progressUpdate += value;
			}
			remove
			{
				this._progressUpdate -= value;
			}
		}

		public event CompletionHandler Completed
		{
			add
			{
				this._completed += value;
			}
			remove
			{
				this._completed -= value;
			}
		}

		public string InputFolder
		{
			get;
			private set;
		}

		public enum Result
		{
			Successful = 0,
			Unwound = 1,
			FailedToUnwind = 2
		}

		public delegate void ProgressHandler( Installer installer, Transaction transaction, string progress );
		public delegate void CompletionHandler( Installer installer, Result result );


		/// <summary>
		/// Returns Successful if every transaction passes, Unwound if one failed and each rollback
		/// worked, or FailedToUnwind if any rollback threw. Completed receives the same value just
		/// before the return.
		/// </summary>
		public Result Install( ICollection<Transaction> transactions, string inputsFolder )
		{
			Result result = Result.Successful;
			this.InputFolder = inputsFolder;
			
			List<Transaction> executed = new List<Transaction>();
			foreach ( Transaction t in transactions ) 
			{
				// Inserting at the front before executing keeps the list newest first, so the
				// rollback loop undoes in reverse order and also covers the failing transaction
				// itself. For A, B, C with B failing, B is unwound and then A.
				executed.Insert(0, t);
				if ( !this.ExecuteTransaction(t) ) 
				{
					result = Result.Unwound;
					this.ReportProgress( null, "Unwinding installation" );

					foreach ( Transaction u in executed ) 
					{
						// A rollback that throws is logged, and the loop carries on with the older
						// transactions instead of stopping.
						try 
						{
							this.ReportProgress( u, "Rolling back" );
							u.Unwind();
						}
						catch ( Exception ex )
						{
							result = Result.FailedToUnwind;
							this.ReportProgress( u, "Failed unwind" );
							Utils.Log( LogVerbosity.Summary, string.Format("Transaction {0} failed to unwind: {1}", u, ex) );
						}
					}
					this.ReportProgress( null, "Stopping installation" );
					Utils.Log( LogVerbosity.Summary, string.Format("Stopping installation after transaction '{0}' failed", t.Name) );
					break;
				}
			}

			if ( this._completed != null ) this._completed( this, result );

			return result;
		}

		private bool ExecuteTransaction( Transaction transaction )
		{
			bool ok = false;
			try 
			{
				transaction.Context = this;

				string executeString = "Executing '" + transaction.Name + "'.";
				if ( transaction.Parameters.Count > 0 ) executeString += " Input parameters";
				foreach ( System.Collections.Generic.KeyValuePair<string,string> kvp in transaction.Parameters ) 
				{
					executeString += " : '" + kvp.Key + "' = '" + kvp.Value + "'";
				}
				
				this.ReportProgress( transaction, "Executing" );
				Utils.Log( LogVerbosity.Detailed, executeString );
				transaction.Execute();
				this.ReportProgress( transaction, "Complete" );
				ok = true;
			}
			catch ( Exception ex ) 
			{
				// Transactions marked CanFail count as passed even when Execute throws, so they
				// never start a rollback.
				if ( transaction.CanFail )
				{
					this.ReportProgress( transaction, "Complete (permitted failure)" );
					ok = true;
				}
				else
				{
					this.ReportProgress( transaction, "Failed execution" );
					Utils.Log( LogVerbosity.Detailed, string.Format("Transaction {0} failed execution: {1}", transaction, ex) );
				}
			}
			return ok;
		}

		private void ReportProgress( Transaction transaction, string message )
		{
			string trans = (transaction != null) ? (" (" + transaction.Name + ")") : "";
			Utils.Log( LogVerbosity.Summary, string.Format("Progress update{0}: {1}", trans, message) );
			if ( this._progressUpdate != null ) this._progressUpdate( this, transaction, message );
		}
	}

	public class UpgradeCompleteEventArgs : EventArgs
	{
		public UpgradeCompleteEventArgs( bool success )
		{
			Success = success;
		}

		public bool Success
		{
			get;
			private set;
		}
	}
}
