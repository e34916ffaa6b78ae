/*
 * Keeps a prepaid credit balance for a connection, charges outgoing messages per PDU, and can
 * refill the balance on a daily, weekly, fortnightly or monthly schedule. When the owner is set,
 * the power loads its event log, top-up config and last top-up date. It then hooks an outbound
 * message interceptor and joins a static list that a shared five-minute background job walks to
 * run due top-ups. The balance lives in memory, is loaded lazily from PowerHost.PowerData, and is
 * written back either at once or at most about once a minute. Admin tabs expose the management
 * controls and the credit event log.
 */
using System;
using Ozeki.Ext.SMS;
using Ozeki.Ext.SMS.HLR;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Power that allows a connection cost management.
	/// 
	/// </summary>
	[OzA_Icon("OzIcon_business_and_people/045-investment-1.svg")]
	[OzA_NiceTypeName("Credits")]
	[OzA_Description("This power allows you to manage credits for connections. You can set prepaid credits and daily, weekly or monthly credit limits.")]
	[DataContractAttribute(Name = "OzPowerCredits", Namespace = "Ozeki")]
	public class OzPowerCredits : OzPowerOfC
	{

		#region Auto-topup
		/// <summary>
		/// Static and shared by every instance; once set to true it is never reset, so the
		/// background job is scheduled only once per process.
		/// </summary>
		static bool autoTopupEnabled=false;

		/// <summary>
		/// Guards the creation of the shared list and the one-time enabling of the job.
		/// </summary>
		static object _syncTopup=new object();

		const string currentTopupConfig="PowerCredits_Config";
		/// <summary>
		/// Must be non-null before TopupNow or GetNextTopup run, because both dereference it;
		/// loadTopupConfig always assigns it.
		/// </summary>
		public OzTopupConfig TopupConfig;
		/// <summary>
		/// Holds the JSON form of TopupConfig, kept in step with it by the load and save methods.
		/// </summary>
		public string TopupConfigString;

		/// <summary>
		/// Start point for computing the next due top-up; each due run sets it to the current time.
		/// </summary>
		public DateTime LastTopupDate;
		const string currentTopupDate="PowerCredits_TopupDate";
		
		static OzHeartBeatEntry hbeAutoTopup;

		/// <summary>
		/// Every registered instance; topupNow iterates this list while holding its lock.
		/// </summary>
		static List<OzPowerCredits> powerTopups;


		/// <summary>
		/// Counts PDUs charged since the last save; logUsedCredits turns it into a single negative
		/// log event.
		/// </summary>
		int used;

		void loadTopupConfig()
		{
			string serializedData;
			// A missing entry yields a default config, and its serialized form is stored in
			// TopupConfigString.
			if(!PowerHost.PowerData.TryGetValue(currentTopupConfig, out serializedData ))
			{
				TopupConfig=new OzTopupConfig();
				TopupConfigString=OzSerialize.SerializeJsonToString(TopupConfig);
				return;
			}

			OzTopupConfig settings;
			string error;
			// Unreadable JSON is logged and replaced by the default config, so loading never
			// leaves TopupConfig null.
			if(!OzSerialize.DeserializeJSON<OzTopupConfig>( serializedData, null, out settings, out error)) 
			{
				OzLogger.Log(LogSource, LogLevel.Error, "[CREDITS] Could not load topup config. "+error);
				TopupConfig=new OzTopupConfig();
				TopupConfigString=OzSerialize.SerializeJsonToString(TopupConfig);
				return;
			}


			


			TopupConfig=settings;
			// The stored text is kept as is instead of being serialized again.
			TopupConfigString=serializedData;
		}

		public void saveTopupConfig()
		{
			if(TopupConfig==null)
				return;

			// Serializing again first keeps TopupConfigString in step with any edits made to
			// TopupConfig.
			TopupConfigString=OzSerialize.SerializeJsonToString(TopupConfig);

			PowerHost.PowerData.AddOrUpdate(currentTopupConfig, TopupConfigString, (key,oldv) => { return TopupConfigString; } );
			PowerHost.SavePowerData();
		}

		void loadTopupDate()
		{
			string serializedData;
			if(!PowerHost.PowerData.TryGetValue(currentTopupDate, out serializedData ))
			{
				// With no saved date, the current time is used, so the first top-up falls on the
				// next period boundary (for example, the next midnight for daily).
				LastTopupDate=OzDateTime.Now;
				return;
			}

			DateTime d;
			if(!DateTime.TryParse(serializedData, out d))
			{
				LastTopupDate=OzDateTime.Now;
				return;
			}


			LastTopupDate=d;


		}

		public void saveTopupDate()
		{
			// Seconds precision; loadTopupDate reads this text back with DateTime.TryParse.
			string toSave=LastTopupDate.ToString("yyyy-MM-dd HH:mm:ss");

			PowerHost.PowerData.AddOrUpdate(currentTopupDate, toSave, (key,oldv) => { return toSave; } );
			PowerHost.SavePowerData();
		}


		

		static void registerForAutoTopup(OzPowerCredits p)
		{
			// The list is created under _syncTopup and then locked itself for the add; this is the
			// same list lock that topupNow and unregisterForAutoTopup take.
			lock(_syncTopup)
			{
				if(powerTopups==null)
					powerTopups=new List<OzPowerCredits>();

				lock(powerTopups)
				{
					powerTopups.Add(p);
				}
			}
		}
		static void unregisterForAutoTopup(OzPowerCredits p)
		{
			lock(powerTopups)
			{
				powerTopups.Remove(p);
			}
		}

		/// <summary>
		/// Enables auto top-up for all clients.
		/// </summary>
		public static void enableAutoTopup()
		{
			//never disables.
			if(autoTopupEnabled)
				return;


			lock(_syncTopup)
			{
				// A second check inside the lock stops two threads that both passed the first
				// check from scheduling the job twice.
				if(autoTopupEnabled)
					return;

				autoTopupEnabled=true;
				if(powerTopups==null)
					powerTopups=new List<OzPowerCredits>();


				enableAutoTopupNow();
			}
		}

		static void enableAutoTopupNow()
		{
			// Schedules the static topupNow on the background CPU thread under a fixed name with a
			// five-minute interval; the handle is kept in hbeAutoTopup.
			hbeAutoTopup=OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzPowerCredits/AutoTopup", topupNow, TimeSpan.FromMinutes(5), true);  
			


		}

		static void topupNow()
		{
			// Holding the list lock while iterating makes register and unregister wait until a
			// pass is complete.
			lock(powerTopups)
			{
				foreach(var p in powerTopups)
				{
					try
					{
						p.TopupNow();

					}catch{}
				}
			}
		}

		void TopupNow()
		{

			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Disabled)
				return;

			// A top-up runs only once the computed boundary has passed; since the job runs every
			// five minutes, it can fire up to about five minutes late.
			if(GetNextTopup()>OzDateTime.Now)
				return;

			// The date is moved forward before crediting, which places the next boundary one
			// period later.
			LastTopupDate=OzDateTime.Now;

			//Do top-up.
			addAutoTopupCredits();
		}

		void addAutoTopupCredits()
		{
			switch(TopupConfig.TopupMethod)
			{
				case OzEnum_TopupMethod.Add:
					OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Auto topup. Adding "+TopupConfig.Amount.ToString()+" to balance. Old balance: "+currentCreditCount+". Noew balance: "+(currentCreditCount+TopupConfig.Amount) +".");
					// Add example: balance 40 and amount 100 logs a change of +100 and sets the
					// balance to 140.
					CreditEventManager.AddEvent("Auto topup", "Top up credits. Adding to existing balance.", TopupConfig.Amount, currentCreditCount+TopupConfig.Amount);
					
					currentCreditCount+=TopupConfig.Amount;
					
					save();
					break;
				case OzEnum_TopupMethod.Set:
					OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Auto topup. Setting balance to "+TopupConfig.Amount.ToString()+".");
					// Set example: balance 150 and amount 100 logs -50; the balance is replaced,
					// not increased.
					CreditEventManager.AddEvent("Auto topup", "Top up credits. Setting balance.",TopupConfig.Amount-currentCreditCount, TopupConfig.Amount);
					currentCreditCount=TopupConfig.Amount;
					
					save();
					break;
				case OzEnum_TopupMethod.SetIfBelow:
					// SetIfBelow only raises the balance: with amount 100, a balance of 40 becomes
					// 100, and a balance of 120 is left alone.
					if(TopupConfig.Amount>currentCreditCount)
					{
						OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Auto topup. Setting balance to "+TopupConfig.Amount.ToString()+" because it was bellow the confiure amount.");
						CreditEventManager.AddEvent("Auto topup", "Top up credits. Toppig up balance.",TopupConfig.Amount-currentCreditCount, TopupConfig.Amount);
						currentCreditCount=TopupConfig.Amount;
						
						save();
					}
					break;
			}
		}


		/// <summary>
		/// Returns next top-up date
		/// </summary>
		public string GetNextTopupDate()
		{
			// Returns the text "Disabled" instead of a date so the UI can show it directly.
			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Disabled)
				return "Disabled";

			return GetNextTopup().ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Returns next top-up date
		/// </summary>
		public DateTime GetNextTopup()
		{
			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Daily)
			{
				// Daily is due at the next midnight after the last top-up, whatever the time of
				// day it ran.
				return LastTopupDate.AddDays(1).Date;
			}
			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Weekly)
			{
				// Weekly is due at 00:00 on the Monday after the week of the last top-up; for
				// example, a Wednesday 15:00 run gives the following Monday.
				return StartOfWeek(LastTopupDate, DayOfWeek.Monday).AddDays(7);
			}

			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Fortnightly)
			{
				return StartOfWeek(LastTopupDate, DayOfWeek.Monday).AddDays(14);
			}

			if(TopupConfig.TopupPeriod==OzEnum_TopupPeriod.Monthly)
			{
				// Monthly is due at midnight on the first day of the next calendar month.
				DateTime start=new DateTime(LastTopupDate.Year, LastTopupDate.Month, 1);
				return start.AddMonths(1);
			}

			// Any other period never becomes due, because no time is later than DateTime.MaxValue.
			return DateTime.MaxValue;

		}

		public DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
	    {
	        // Adding 7 keeps the result from 0 to 6 when the enum difference is negative; for
	        // example, Sunday (0) with Monday (1) gives (7 - 1) % 7 = 6, so it steps back six days
	        // to Monday at midnight.
	        int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
	        return dt.AddDays(-1 * diff).Date;
	    }
		#endregion




		#region Credit count
		//We do not like busy files. 
		int currentCreditCount=0;
		/// <summary>
		/// Makes GetCreditCount read PowerData only once; later reads use the in-memory count.
		/// </summary>
		bool creditCountLoaded=false;
		const string currentCredits="PowerCredits_Current";
		public void AddCredits(string user, int credits)
		{

			// GetCreditCount is called so a stored balance is loaded before the amount is added.
			int cc=GetCreditCount();


			OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Adding "+credits.ToString()+" to balance. Previous balance: "+cc+". Adding: "+credits+". New balance: "+(cc+credits));

			cc=cc+credits;

			// SetCredits saves immediately, skipping the once-a-minute limit that message charges
			// use.
			SetCredits(cc);


			CreditEventManager.AddEvent(user,"Add credits", credits, cc);

		}

		public void TopupCreditsTo(string user, int credits)
		{
			// Only raises the balance; for example, a target of 100 with 80 current adds 20, and
			// with 120 current nothing changes.
			if(currentCreditCount>=credits)
			{
				OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] No credit topup needed. Credit count is above desired level. Desired level: "+credits.ToString()+". Current credit count: "+currentCreditCount.ToString());
				return;
			}

			int d=credits-currentCreditCount;
			OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Topping up to "+credits.ToString()+". Desired level: "+credits.ToString()+". Current credit count: "+currentCreditCount.ToString()+". Adding: "+d);

			CreditEventManager.AddEvent(user,"Top up credits to "+credits.ToString(), d, credits);

			currentCreditCount=credits;
			SetCredits(currentCreditCount);
			
		}


		public int GetCreditCount()
		{
			if(!creditCountLoaded)
			{
				// The flag is set before reading, so a missing or non-numeric stored value leaves
				// the count at 0 and is not read again.
				creditCountLoaded=true;
				string currentCreditsString;
				if(!PowerHost.PowerData.TryGetValue(currentCredits, out currentCreditsString ))
				{
					return 0;
				}

				int intValue;
				if(!int.TryParse(currentCreditsString, out intValue)) 
				{
					return 0;
				}

				currentCreditCount=intValue;
			}
			return currentCreditCount;
		}

		public void SetCredits(int credits)
		{
			currentCreditCount=credits;
			saveNow();
		}

		//save heartbeat.
		OzHeartBeatEntry hbe;
		//last time the credit count was saved.
		DateTime _lastSaved;

		/// <summary>
		/// Saves at most about once a minute. If a delayed save is already pending, the call
		/// returns. If the last save is over a minute old, it saves now; otherwise it schedules
		/// saveNow one minute ahead. For example, a save at 10:00:00 followed by a charge at
		/// 10:00:20 schedules a save for 10:01:20, and charges before then add no further saves.
		/// </summary>
		void save()
		{
			// A pending scheduled save already covers any change made since it was scheduled.
			if(hbe!=null)
				return;

			//save every minute only.
			if(_lastSaved.AddMinutes(1)<OzDateTime.Now)
			{
				saveNow();
				return;
			}
			hbe=OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzPowerCredits", saveNow, OzDateTime.Now.AddMinutes(1),false);

		}

		void saveNow()
		{
			// Clearing the handle first lets the next change schedule a new delayed save.
			hbe=null;
			lock(this)
			{
				SaveCreditCount();
			}
		}

		void SaveCreditCount()
		{
			// Usage is logged before the balance is written, so the log event carries the balance
			// that is being saved.
			logUsedCredits();
			_lastSaved=OzDateTime.Now;

			string newvalue=currentCreditCount.ToString();

			OzLogger.Log(LogSource, LogLevel.Info, "[CREDITS] Balance updated to: "+newvalue+".");

			PowerHost.PowerData.AddOrUpdate(currentCredits, newvalue, (key,oldvalue) => { return newvalue; } );
			PowerHost.SavePowerData();

			// Notifies listeners of the "Credits" property after the new value has been stored.
			CallOnPropertyChanged("Credits");
		}

		void logUsedCredits()
		{
			if(used==0)
				return;
			
			// Example: charges of 1, 2 and 1 PDUs since the last save produce one event of -4.
			int toln=-1*used;
			used=0;
			CreditEventManager.AddEvent("User","Use credits", toln, currentCreditCount);
			
		}
		#endregion

		#region Log
		OzCreditEventManager CreditEventManager;

		/// <summary>
		/// Shows credit balance.
		/// </summary>
		[OzA_Details_ControlTable( "Credits", Section="Connection")]
		public OzGPC CreditBalance
		{
			get
			{
				// Each read returns a new small balance control bound to this power.
				return new OzGPC_CreditBalanceSmall(this);
			}
		}
		#endregion

		#region Usage

		protected override void OwnerSet()
		{
			// The event manager is created first because the later steps and the message path
			// record credit events through it.
			setupCreditEventManager();
			// The config and date are loaded before registering, so the background job never sees
			// a null TopupConfig.
			loadTopupConfig();
			loadTopupDate();
			registerInterceptor();
			// This call creates the shared list if needed, so it must run before
			// registerForAutoTopup adds to the list.
			enableAutoTopup();
			registerForAutoTopup(this);

		}

		public override void OwnerUninstalled()
		{
			// Removes this instance from the shared list so the background job stops topping it
			// up.
			unregisterForAutoTopup(this);
			base.OwnerUninstalled();
		}

		protected override void SafeDispose()
		{
			base.SafeDispose ();

			
		}

		void registerInterceptor()
		{
			
			C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("OzPowerCredits/Out", messageInterceptor));
		}

		bool messageInterceptor(OzMessageDeliveryTask msg)
		{
			string error;
			if(!UseCredits(msg, out error))
			{
				OzLogger.Log(LogSource, LogLevel.Warning, "Could not send message. "+error);

				// Returns true only when UseCredits fails for lack of credits; a charged message
				// returns false.
				return true;
			}
			return false;
		}

		bool UseCredits(OzMessageDeliveryTask task, out string error)
		{
			// Each PDU of a message costs one credit.
			int pduCount=getPDUCount(task);

			//Not enough credits for the message.
			if(currentCreditCount<pduCount)
			{
				error="Insufficient credits.";

				// The sender is told about the failure through delivery reports, and the balance
				// is left unchanged.
				notifySender(task);

				return false;
			}


			currentCreditCount-=pduCount;

			used+=pduCount;
			// Charges use the throttled save, so a burst of messages causes at most about one
			// write per minute.
			save();
			
			error=null;
			return true;
		}

		void notifySender(OzMessageDeliveryTask task)
		{
			int pduCount=getPDUCount(task);
			
			string sr;
			for(int i=1;i<=pduCount;++i)
			{
				// Fallback reference built from the task ID and the PDU number; for example, task
				// "abc" with two PDUs and no tags gives "abc_1" and "abc_2".
				string defaultSR=task.ID+"_"+i.ToString();
				string prop="PduSubmitReference_"+i.ToString();
				sr=task.Message.Tags.GetTag(prop);
				if(string.IsNullOrEmpty(sr))
					sr=defaultSR;
				
				notifySender(task, sr);
			}
		}

		int getPDUCount(OzMessageDeliveryTask task)
		{
			var p=task.Message.Tags.GetTag("PduCount");
			// A missing or non-numeric PduCount tag counts as one PDU; any integer that parses is
			// returned as is.
			if(string.IsNullOrEmpty(p))
				return 1;
			
			int i;
			if(!int.TryParse(p, out i))
				return 1;


			return i;
		}

		void notifySender(OzMessageDeliveryTask task, string submitRef)
		{
			OzDeliveryReport dr = new OzDeliveryReport();
			
			// The report is attributed to this power's connection and marks the message
			// NotDelivered with the reason "Insufficient credits".
			dr.DeliveryReportReceivedOnConnection = C.ID;
			dr.ToAddress = task.Message.ToAddress;
			dr.FromAddress = task.Message.FromAddress;
			dr.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
			dr.StatusMessage = "Insufficient credits";
			dr.SubmitReference=submitRef;
			
			C.Msg.DeliveryFailed(task.ID, dr, C, false);
		}


		#endregion


		#region to be used by admin
        
		public override List<OzProvidedTabPage> GetTabs( OzHttpRequestParams r)
		{

			var tabs=base.GetTabs(r);
			
			// Adds the management and log tabs after the tabs the base class provides.
			tabs.Add(createTabCreditManagement());
			tabs.Add(createTabCreditLog());
			return tabs;
		} 
        private OzProvidedTabPage createTabCreditManagement()
		{
			var title="Credits";
			var content=new OzGPC_CreditManagement( this);
			return new OzProvidedTabPage(title, content);
		}

        private OzProvidedTabPage createTabCreditLog()
		{
			var title="Credit log";
			var content=createCreditLog();


			return new OzProvidedTabPage(title, content);
		}


		OzGPC createCreditLog()
		{
			// The event log is shown as an admin grid with a form.
			return CreditEventManager.Admin(OzAdminType.GridWithForm);
		}

        #endregion



		void setupCreditEventManager()
		{
			// Events are written under a "CreditEvents" folder in the power's data directory, with
			// file names starting with "CE_", and log to this power's log source.
			CreditEventManager=new OzCreditEventManager();
			CreditEventManager.M.LogSource=LogSource;
			
			CreditEventManager.MakePersistent(new string[] { PowerHost.DataDir, "CreditEvents", "CE_" });
		}
	}
}
