/*
 * Keeps SQL commands that failed so they can run again later, using three stores for one owner ID.
 * The pending store holds commands to retry, the failed store holds those given up on, and the
 * pattern store decides which SQL qualifies. All three are created together, each persisted under
 * "Databases" and the ID with its own name. The properties recreate them on demand if Dispose has
 * cleared them. HandleFailedSQLExecution routes each failed command: non-matching SQL is ignored,
 * a command with too many tries moves to the failed store, and any other command is queued once in
 * pending.
 */
using System;
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// Handles fail safe queries
	/// </summary>
	public class OzDatabaseFailedQueryManager : IDisposable
	{
		/// <summary>
		/// Owner ID passed to CreateFailedQueryManagers; the three stores are persisted under it.
		/// </summary>
		private string ID;

		/// <summary>
		/// Compared with OzSQLCommand.Tries in HandleFailedSQLExecution, where a command with more
		/// than 5 tries is moved to the failed store.
		/// </summary>
		public const int FailedSQLExecutionIntervalInMinutes = 5;

		public OzSQLCommandPendingManager _pendingQueries;
		public OzSQLCommandQueryManager _failedQueries;
		public OzSQLCommandPatternManager _failedQueryStorePattern;

        /// <summary>
        /// Initializes a new instance of the OzDatabaseFailedQueryManager class.
        /// </summary>
        /// <param name="id">An identifier used to externally save the objects. The id will contain the Account ID of the account which uses the database system to which this service belongs.</param>
		public OzDatabaseFailedQueryManager(string id)
		{
			ID = id;
			// Creates the three stores at once, so the properties normally find them ready.
			CreateFailedQueryManagers(this.ID);
		}

		/// <summary>
		/// Releases the resources used by this object gracefully.
		/// </summary>
		public void Dispose()
		{
			disposeQueryManagers();
		}

		/// <summary>
		/// Queries to be rerun until successful
		/// </summary>
		public OzSQLCommandPendingManager PendingQueries
		{
			get
			{
				// After Dispose the field is null. Reading the property then recreates all three
				// stores for the same ID.
				if (_pendingQueries == null)
				{
					CreateFailedQueryManagers(this.ID);
				}
				return _pendingQueries;
			}
		}

		/// <summary>
		/// The queries that have been considered failed
		/// </summary>
		public OzSQLCommandQueryManager FailedQueries
		{
			get
			{
				if (_failedQueries == null)
				{
					CreateFailedQueryManagers(this.ID);
				}
				return _failedQueries;
			}
		}

		/// <summary>
		/// Returns the failed query pattern
		/// </summary>
		public OzSQLCommandPatternManager FailedQueryStorePattern
		{
			get
			{
				if (_failedQueryStorePattern == null)
				{
					CreateFailedQueryManagers(this.ID);
				}
				return _failedQueryStorePattern;
			}
		}

		/// <summary>
		/// Creates the object once and registers them externally
		/// </summary>
		public void CreateFailedQueryManagers(string location)
		{
			// Only _pendingQueries is checked. The three fields are set together here and cleared
			// together in disposeQueryManagers, so one check stands for all.
			if (this._pendingQueries != null)
				return;

			_pendingQueries = new OzSQLCommandPendingManager();
			// The three stores share the first two arguments and differ only in the last, giving
			// each its own persisted name for the same owner.
			_pendingQueries.MakePersistent("Databases", location, "Pending");
			_failedQueries = new OzSQLCommandQueryManager();
			_failedQueries.MakePersistent("Databases", location, "Failed");
			_failedQueryStorePattern = new OzSQLCommandPatternManager();
			_failedQueryStorePattern.MakePersistent("Databases", location, "Pattern");
		}

		/// <summary>
		/// Since we no longer need the objects, dereferences them so they can be collected by the garbage collector
		/// </summary>
		private void disposeQueryManagers()
		{
			// Each store is disposed and nulled on its own, so calling Dispose twice does no harm.
			if (_pendingQueries != null)
			{
				_pendingQueries.Dispose();
				_pendingQueries = null;
			}

			if (_failedQueries != null)
			{
				_failedQueries.Dispose();
				_failedQueries = null;
			}

			if (_failedQueryStorePattern != null)
			{
				_failedQueryStorePattern.Dispose();
				_failedQueryStorePattern = null;
			}
		}

		/// <summary>
		/// Adds a query to the queue so that it can be rerun later
		/// </summary>
		public void HandleFailedSQLExecution(OzSQLCommand SQLRequest)
		{
			// SQL that matches none of the stored patterns is not kept at all.
			if (!FailedQueryStorePattern.IsMatchAny(SQLRequest.SQL))
				return;

			// Example: a command with Tries 6 leaves pending and goes to the failed store, while
			// Tries 5 goes on to be queued. The false argument is passed to Remove as shown.
			if (SQLRequest.Tries > FailedSQLExecutionIntervalInMinutes)
			{
				PendingQueries.Remove(SQLRequest, false);
				FailedQueries.Add(SQLRequest);
				return;
			}

			// The pending key is the command ID, so a command already queued is not added a second
			// time.
			if (PendingQueries.ContainsKey(SQLRequest.ID))
				return;

			// ExecutedDate is set only the first time, so it keeps the time of the first failure
			// across retries.
			if (SQLRequest.ExecutedDate == null)
				SQLRequest.ExecutedDate = OzDateTime.Now;

			PendingQueries.Add(SQLRequest);
		}
	}
}
