#region Namespace imports """""""""""""""""""""""""""""""""""""""""""""""""""""

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Ozeki;

using OzExpression = System.Linq.Expressions.Expression;

#endregion

namespace Ozeki
{
  #region Attributes """""""""""""""""""""""""""""""""""""""""""""""""""""""""""

  [OzA_NiceTypeName("Job")]
  [OzA_TypeDescription(BaseType = true)]
  [OzA_Icon("OzAddressBook_Standard.svg", Mini16x16 = "AddressBook_top_menu.svg")]
  [OzA_Description("A group notification job is a list of communication tasks, such " +
                   "as e-mail, sms or voice calls. Click start to run this job.")]
  [OzA_FormHeader(DescriptionLabel = "To create a message delivery job please select an " +
                                     "address book, a content and a connection. After the " +
                                     "job is created, you will be presented with the " +
                                     "option to deliver the selected content to the list.")]
  [OzA_ListHeader("OzDialerJob", TableNewButtonCaption = "Create new message delivery job")]
  [DataContract(Name="OzDialerJob", Namespace="Ozeki")]
  [KnownType(typeof(Ozeki.OzMessageDeliveryTask))]
  [KnownType(typeof(Ozeki.OzEmailMessage))]
  [KnownType(typeof(Ozeki.OzSMSMessage))]
  [KnownType(typeof(Ozeki.OzContactDialer))]
  [KnownType(typeof(Ozeki.OzContent))]
  [KnownType(typeof(Ozeki.OzEmailQuickStart))]
  [KnownType(typeof(Ozeki.OzSMSQuickStart))]
  [KnownType(typeof(Ozeki.OzQuickEmailMessage))]
  [KnownType(typeof(Ozeki.OzQuickSMSMessage))]
#if VOIP_PHONE
  [KnownType(typeof(Ozeki.OzAudioFile))]
#endif
  #endregion
  public class OzDialerJob : OzManagedItemWithName,
                             IOzUpdateNotification, IOzLogSource
  {
    #region Events """""""""""""""""""""""""""""""""""""""""""""""""""""""""""""""

    public event EventHandler OnStarted;
    public event EventHandler OnStopped;
    public event EventHandler OnLoadingStarted;
    public event EventHandler OnLoadingFinished;

    #region Public accessors """""""""""""""""""""""""""""""""""""""""""""""""""""

    public bool IsStarted { get; private set; }

    public bool IsLoadingStarted { get; private set; }

    public string LastLoadingReason { get; private set; }

    #endregion

    #region Event helpers """"""""""""""""""""""""""""""""""""""""""""""""""""""""

    private void callOnStarted()
    {
      IsStarted = true;
      OnStarted.Raise(this);
    }

    private void callOnStopped()
    {
      IsStarted = false;
      OnStopped.Raise(this);
    }

    private void callOnLoadingStarted(string reason)
    {
      LastLoadingReason = reason;
      IsLoadingStarted = true;
      OnLoadingStarted.Raise(this, new OzEventArgs<string>(reason));
    }

    private void callOnLoadingFinished()
    {
      IsLoadingStarted = false;
      OnLoadingFinished.Raise(this);
    }

    #endregion

    #endregion

    #region Attachments and detachments """"""""""""""""""""""""""""""""""""""""

    private AutoResetEvent _reportReceivedFlag;

    #endregion

    #region List view and details """""""""""""""""""""""""""""""""""""""""""""""

    [OzA_ComboOption]
    [OzA_NiceTypeName("Name")]
    [OzA_Validator(typeof(OzValidator_NotEmpty))]
    public override string Name
    {
      get
      {
        if (Job == null) { return null; }
        return Job.Name;
      }

      set
      {
        if (Job != null) { Job.Name = value; }
        base.Name = value;
      }
    }

    [OzA_List("JobName", Label="Job name", Collapse=OzA_List.OzCollapse.MobilePhone)]
    [OzA_Details_ControlTable("JobName", Label="Job name", Section="General")]
    public string JobName
    {
      get { return Job.Name; }
    }

    [OzA_List("AddressBook", Label="Address book", Type=typeof(OzGPC_AddressbookLink))]
    [OzA_Details_ControlTable("AddressBook", Label="Address", Section="General",
                              Type=typeof(OzGPC_AddressbookLink))]
    public OzAddressBook AddressBook
    {
      get { return Job.AddressBook; }
    }

    [OzA_List("Content")]
    [OzA_Details_ControlTable("Content", Section="General")]
    public OzGPC Content
    {
      get
      {
        if (Job.ContentToDeliver == null) { return null; }
        return Job.ContentToDeliver.Description;
      }
    }

    [OzA_List("Created", Label="Created time")]
    [OzA_Details_ControlTable("Created", Section="General")]
    [OzA_Order(Direction=OzOrderDirection.Descending)]
    public string Created
    {
      get { return Job.Created.ToString("yyyy.MM.dd.HH:mm"); }
    }

    private const string ReportPathCsvLinkAttrName = "ReportPathCsvLink";

    [OzA_List("ReportPathCsvLink", Label="Report/CSV", Type=typeof(OzGPC_Hyperlink),
              InitParameters=new object[] { "Download", true }
    )]
    [OzA_Details_ControlTable("ReportPathCsvLink", Section="Reports", Label="CSV",
                              Type=typeof(OzGPC_Hyperlink), InitParameters=new object[]
                              { "Download", true }
    )]
    public string ReportPathCsvLink
    {
      get { return pathToHref(ReportPathCsv); }
    }

    private const string ReportPathXmlLinkAttrName = "ReportPathXmlLink";

    [OzA_List("ReportPathXmlLink", Label="Report/XML", Type=typeof(OzGPC_Hyperlink),
              InitParameters=new object[] { "Download", true }
    )]
    [OzA_Details_ControlTable("ReportPathXmlLink", Section="Reports", Label="XML",
                              Type=typeof(OzGPC_Hyperlink), InitParameters=new object[]
                              { "Download", true }
    )]
    public string ReportPathXmlLink
    {
      get { return pathToHref(ReportPathXml); }
    }

    [OzA_Form("DialerJob", Label="", TabPage="General", GroupBox="Message delivery job",
              Type=typeof(OzGPC_DialerJobEditor_WithPreview)
    )]
    public OzDialerJobRequest Job
    {
      get
      {
        if (_job == null)
        {
          _job = new OzDialerJobRequest();
        }
        return _job;
      }
      set
      {
        _job = value;
        // The job form's request carries the typed name: the job's own name and its log file,
        // set up from the generated name when the job was made, follow it.
        if (value?.Name == null || value.Name == base.Name) { return; }
        base.Name = value.Name;
        unregisterLogConsumer();
        setupLogging();
      }
    }

    [DataMember(Order = 0)]
    private Ozeki.OzDialerJobRequest _job;

    [OzA_List("StartStop", Label="Start/Stop", Type=typeof(Ozeki.OzGPC_DialerJobStartStop))]
    public OzDialerJob StartStop
    {
      get { return this; }
    }

    [OzA_List("Details", Type=typeof(Ozeki.OzGPC_Button_Details),
              InitParameters=new object[] { "Open" })]
    public OzDialerJob Details
    {
      get { return this; }
    }

    [OzA_Details_ControlTable("Connection", Section="General",
                              Type=typeof(OzGPC_ManagedItemDetailsLinkByName))]
    public OzC Connection
    {
      get { return Job.ConnectionDevice; }
    }

    public const string CompletedProgressAttrName = "SuccessCount";

    [OzA_Details_ControlTable("SuccessCount", Name="Success count", Section="Stats",
      InitParameters=new object[] { "", "Green" })
    ]
    public string CompletedProgress
    {
      get { return SuccessCount+" ("+GetSuccessRateText()+")"; }
    }

    public const string FailedProgressAttrName = "FailedProgress";
    [OzA_Details_ControlTable("FailedProgress", Label="Failure count", Section="Stats",
      InitParameters=new object[] { "", "Red" })
    ]
    public string FailedProgress
    {
      get { return FailureCount+" ("+GetFailureRateText()+")"; }
    }

    public override OzGPC GPC_Details_Main(OzHttpRequestParams r)
    {
      return new OzGPC_DialerJobDetails(r, this);
    }

    public string GetSuccessRateText()
    {
      return GetRateText(SuccessCount);
    }

    public string GetFailureRateText()
    {
      return GetRateText(FailureCount);
    }

    private string GetRateText(double count)
    {
      int total = TaskCount;
      if (total <= 0) { return "0%"; }
      double rate = 100 * (count / total);
      rate = Math.Round(rate, 2);
      return rate+"%";
    }

    private static string pathToHref(string path)
    {
      if (string.IsNullOrEmpty(path)) { return null; }
      if (!ZenbeNex.FileExists(path)) { return null; }
      // remove absolute root
      if (!path.StartsWith(ZenbeNex.DataDir)) { return null; }
      string href = path.Substring(ZenbeNex.DataDir.Length);
      OzHttpRequestFilterStaticContent.RegisterContent(href, path, null);
      return href;
    }

    private void createReports()
    {
      try
      {
        OzLogger.Log(LogSource, LogLevel.Trace, "Generating reports...");
        initExportPathVariables();
        // create full dir tree, otherwise report generator will fail
        ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(ReportPathCsv));
        var tasks = _taskManager.Select().Query();
        var factory = new OzItemManager_ExportImprt<OzMessageDeliveryTask>();
        factory.EnableExport(
          new List<OzExportImportTypes>
          {
            OzExportImportTypes.XML,
            OzExportImportTypes.CSV
          }
        );
        var exportCsv = factory.Export(OzExportImportTypes.CSV);
        var exportXml = factory.Export(OzExportImportTypes.XML);
        wireUpExportEvents(exportCsv);
        wireUpExportEvents(exportXml);
        exportCsv.Export(tasks, ReportPathCsv);
        exportXml.Export(tasks, ReportPathXml);
      }
      catch (Exception ex)
      {
        OzLogger.Log(LogSource, LogLevel.Error,
                     "Failed to generate reports. "+ex.Message);
      }
    }

    private void export_OnExceptionOccurred(object sender, OzEventArgs<Exception> e)
    {
      var export = sender as OzExportImport<OzMessageDeliveryTask>;
      if (export == null) { return; }
      wireDownExportEvents(export);
      OzLogger.Log(LogSource, LogLevel.Error,
                   "Report generation failed. "+e.Item.Message);
      CallOnPropertyChanged(ReportPathCsvLinkAttrName);
      CallOnPropertyChanged(ReportPathXmlLinkAttrName);
    }

    private void export_OnExportProgress(object sender, OzExportImportArgs e)
    {
      var export = sender as OzExportImport<OzMessageDeliveryTask>;
      if (export == null) { return; }
      wireDownExportEvents(export);
      OzLogger.Log(LogSource, LogLevel.Trace,
                   "Report generated: " + Path.GetFileName(e.Path)
      );
      CallOnPropertyChanged(ReportPathCsvLinkAttrName);
      CallOnPropertyChanged(ReportPathXmlLinkAttrName);
    }

    private void wireUpExportEvents(OzExportImport<OzMessageDeliveryTask> export)
    {
      export.OnExportProgress += export_OnExportProgress;
      export.OnExceptionOccurred += export_OnExceptionOccurred;
    }

    private void wireDownExportEvents(OzExportImport<OzMessageDeliveryTask> export)
    {
      export.OnExportProgress -= export_OnExportProgress;
      export.OnExceptionOccurred -= export_OnExceptionOccurred;
    }

    private void initExportPathVariables()
    {
      var fileNameWithoutExt = CyneTraStrings.ToFileName(Name)+
                               "_"+OzDateTime.NowStringAsFileName;
      ReportPathCsv = getReportPath(fileNameWithoutExt, OzExportImportTypes.CSV);
      ReportPathXml = getReportPath(fileNameWithoutExt, OzExportImportTypes.XML);
      updateItemInManager();
    }

    private string getReportPath(string fileNameWithoutExt, OzExportImportTypes format)
    {
      var appName = M.GetItemManager().OwnerApp.NameAsValidFileName;
      var fileName = fileNameWithoutExt+"."+
                     OzA_NiceTypeName.Get(format).ToLower();
      return Path.Combine(
        ZenbeNex.DataDir, "AppData", appName, "Reports",
        fileName
      );
    }

    /// <summary>
    /// Removes report files.
    /// Variables must be removed from db by the caller.
    /// </summary>
    private void removeReports()
    {
      ZenbeNex.DeleteFile(ReportPathCsv);
      ZenbeNex.DeleteFile(ReportPathXml);
    }

    public void ProcessSubmitAccepted(OzMessageDeliveryTask taskReceived)
    {
      var task = _taskManager.FirstOrDefault(
        t => t.ID == taskReceived.ID
      );
      if (task == null) { return; }
      task.Progress = 100;
      task.Message.AddSubmitReport(taskReceived.Message.SubmitReport);
      // it also calls delta queries and makes persistent, but does not save file
      _taskManager.UpdateItem(task);
      OzLogger.Log(
        LogSource, LogLevel.Trace,
        "Message submit successful. "+task.Message
      );
      OzMessageDeliveryTask tmp;
      if (!_tasksUnderSumbitById.TryRemove(task.ID, out tmp)) { return; }
      SuccessCount++;
      updateItemInManager();
      reportReceived();
      CallOnPropertyChanged(CompletedProgressAttrName);
    }

    public void ProcessSubmitRejected(OzMessageDeliveryTask taskReceived)
    {
      var task = _taskManager.FirstOrDefault(
        t => t.ID == taskReceived.ID
      );
      if (task == null) { return; }
      task.Message.AddSubmitReport(taskReceived.Message.SubmitReport);
      // it also calls delta queries and makes persistent, but does not save file
      _taskManager.UpdateItem(task);
      OzLogger.Log(
        LogSource, LogLevel.Trace,
        "Message submit failed. "+taskReceived.Message
      );
      OzMessageDeliveryTask tmp;
      if (!_tasksUnderSumbitById.TryRemove(task.ID, out tmp)) { return; }
      FailureCount++;
      updateItemInManager();
      reportReceived();
      CallOnPropertyChanged(FailedProgressAttrName);
    }

    public void ProcessSubmitProgress(OzMessageDeliveryTask taskReceived)
    {
      var task = _taskManager.FirstOrDefault(
        t => t.ID == taskReceived.ID
      );
      if (task == null) { return; }
      task.Progress = taskReceived.Progress;
      _taskManager.UpdateItem(task);
    }

    private void reportReceived()
    {
      _reportReceivedFlag.Set();
      if (!IsCompleted) { return; }
      _isCompleted = true;
      updateItemInManager();
      requestStop();
      createReports();
      _taskManager.Clear();
    }

    private void updateItemInManager()
    {
      var mgr = M.GetItemManager() as OzItemManager;
      if (mgr == null) { return; }
      mgr.MasterUpdate(this, false);
    }

    public void generateTasksNow()
    {
      try
      {
        var tasks = createTasks();
        _taskManager.WaitForLoadCompleted();
        _taskManager.Clear();
        foreach (var task in tasks)
        {
          if (IsDisposed) { throw new ObjectDisposedException(GetType().Name); }
          _taskManager.Add(task);
        }
        SuccessCount = 0;
        FailureCount = 0;
        TaskCount = _taskManager.Count;
        updateItemInManager();
        CallOnPropertyChanged(CompletedProgressAttrName);
        CallOnPropertyChanged(FailedProgressAttrName);
        CallOnPropertyChanged(TaskCountAttrName);
      }
      catch (Exception ex)
      {
        OzLogger.Log(
          LogSource, LogLevel.Error,
          "Error occurred while generating tasks. "+ex.Message
        );
      }
    }

    private List<OzMessageDeliveryTask> createTasks()
    {
      var connection = Job.ConnectionDevice ?? throw new Exception("Connection is null.");
      var addressbook = Job.AddressBook ?? throw new Exception("Address book is null.");
      var content = Job.ContentToDeliver ?? throw new Exception("Content is null.");
      var contacts = addressbook.Select().Query();
      var signature = loadSignature();
      var tasks = new List<OzMessageDeliveryTask>();
      foreach (var contact in contacts)
      {
        addTasks(tasks, connection, contact, content, signature);
      }
      checkJobTaskLimit(tasks.Count);
      return tasks;
    }

    /// <summary>
    /// A job may hold as many tasks as the job task limit (JTL) allows: the value an activated
    /// license of the product sets (none set: no limit), otherwise the limitation's default.
    /// A larger job is refused: no task of it is created.
    /// </summary>
    private static void checkJobTaskLimit(int taskCount)
    {
      var productCode = FenreRaBulkMessenger.Instance.ProductCode;
      var limitation = new OzLimitationJobTaskLimit();
      if (OzLicenseCodeManager.Instance.GetLicenseState(productCode) == OzLicenseState.Activated)
      {
        string value;
        var license = OzLicenseCodeManager.Instance.GetBestLicenseCode(productCode);
        if (!license.Limitations.TryGetValue(OzLimitationJobTaskLimit.GetShortCode, out value)) { return; }
        limitation.SetValue(value);
      }
      var limit = int.Parse(limitation.GetValue());
      if (taskCount > limit)
      {
        throw new Exception("The job has " + taskCount + " tasks, but the license allows " + limit +
                            " tasks in a job (" + limitation.FullName + ").");
      }
    }

    private string loadSignature()
    {
      var config = OzBulkMessengerConfigManager.Instance
          .FirstOrDefault(c => c is OzConf_Signature) as OzConf_Signature;
      if (config == null) { return null; }
      return config.Signature;
    }

    private void addTasks(List<OzMessageDeliveryTask> tasks, OzC c, OzContact contact,
                          OzContent content, string signature)
    {
      var recipients = getRecipients(c, contact);
      var messages = content.ToMessages(recipients);
      foreach (var message in messages)
      {
        message.ToConnection = c.ID;
        message.Tags.AddTag(TAG_JOB_ID, ID);
        if (!string.IsNullOrEmpty(signature))
        { message.Tags.AddTag("Signature", signature); }
        var task = new OzMessageDeliveryTask(message);
        tasks.Add(task);
      }
    }

    private List<string> getRecipients(OzC c, OzContact contact)
    {
      if (c is IOzSMSNetConnection || c is IOzSMSConnection || c is IOzPhoneLine)
      { return getDataValues<OzContactDetail_PhoneNumber>(contact); }
      return getDataValues<OzContactDetail_EmailAddress>(contact);
    }

    /// <summary>
    /// Gets some contact details by type T.
    /// </summary>
    /// <typeparam name="T">Specific type of contact detail</typeparam>
    /// <param name="contact">Contact to search its details in.</param>
    /// <returns>List of detail values.</returns>
    private List<string> getDataValues<T>(OzContact contact) where T : OzContactDetail
    {
      var query = contact.Select();
      var parameter = OzExpression.Parameter(typeof(OzContactDetail), "c");
      var queryExpression = OzExpression.TypeIs(parameter, typeof(T));
      var lambdaExpression = OzExpression.Lambda<Func<OzContactDetail, bool>>(queryExpression, parameter);
      var cds = query.Where(lambdaExpression).Query();
      var result = new List<string>(cds.Count);
      foreach (var cd in cds)
      {
        result.Add(cd.DataValue);
      }
      return result;
    }

    #endregion

    #region TaskManager life cycle """""""""""""""""""""""""""""""""""""""""""""""

    private OzItemManager<OzMessageDeliveryTask> _taskManager;
    public OzItemManager<OzMessageDeliveryTask> TaskManager
    {
      get { return _taskManager; }
    }

    private void taskManagerMakePersistent()
    {
      var app = M.GetItemManager().OwnerApp;
      var fileConfig = _taskManager.CreatePersistanceFileConfig(
        "AppData", app.NameAsValidFileName, "BulkMessengerJobs", ID, "TaskLists", "task_"
      );
      fileConfig.LoadInBackground = true;
      _taskManager.MakePersistent(fileConfig);
    }

    #endregion

    #region Task sending """"""""""""""""""""""""""""""""""""""""""""""""""""""""

    public const string TAG_JOB_ID = "DialerJob_ID";

    /// <summary>Size of the window that cannot send more than this amount of tasks for submission.</summary>
    private const int WINDOW_SIZE = 4;

    private ConcurrentDictionary<string, OzMessageDeliveryTask> _tasksUnderSumbitById;

    private bool _stopRequested;

    public void Start()
    {
      if (!IsInitialized) { return; }
      if (IsStarted) { return; }
      // prevent run twice
      IsStarted = true;
      OzFeatureBackground.Instance.BackgroundThreadCPUAsync
        .RunJobAsync("OzDialerJob/startNow", startNow);
    }

    private void startNow()
    {
      DonePopupMessageDeliveryCompleted = false;
      var startTime = OzDateTime.Now;
      OzLogger.Log(LogSource, LogLevel.Trace, "Job execution started.");
      callOnStarted();
      workSafe();
      callOnStopped();
      var totalTime = OzDateTime.Now - startTime;
      OzLogger.Log(
        LogSource, LogLevel.Trace,
        "Job execution stopped. "+
        "Success: "+SuccessCount+" ("+GetSuccessRateText()+"), "+
        "Failure: "+FailureCount+" ("+GetFailureRateText()+"), "+
        "Total time: "+totalTime.ToString("c")
      );
    }

    private void workSafe()
    {
      try { work(); }
      catch (Exception ex)
      {
        OzLogger.Log(LogSource, LogLevel.Error,
                     "Error occurred while sending out messages. ", ex.Message
        );
      }
    }

    private void work()
    {
      _tasksUnderSumbitById.Clear();
      _taskManager.WaitForLoadCompleted();
      var query = _taskManager.Select();
      var tasks = query.Where(t => t.Message.SubmitReport == null).Query();
      var app = M.GetItemManager().OwnerApp;
      var l = tasks.Count;
      var nTasksToSend = WINDOW_SIZE;
      for (var i = 0; ; )
      {
        // adjust window size for the last n tasks
        if (i+nTasksToSend > l) 
        {
          nTasksToSend = l-i;
        }
        if (nTasksToSend > 0)
        {
          var task = tasks[i++];
          _tasksUnderSumbitById.TryAdd(task.ID, task);
          app.Msg.Out(task); // queues the tasks in the delivery module
          // check window size with remaining tasks
          if (--nTasksToSend > 0) { continue; }
        }
        _reportReceivedFlag.WaitOne(2000);
        if (_stopRequested) { break; }
        var nTasksRemained = _tasksUnderSumbitById.Count;
        if (nTasksRemained < WINDOW_SIZE) { nTasksToSend = WINDOW_SIZE-nTasksRemained; }
      }
      _stopRequested = false;
    }

    public void Stop()
    {
      if (!IsStarted) { return; }
      var stopRequestedNow = requestStop();
      if (!stopRequestedNow) { return; }
      callOnLoadingStarted("Stopping...");
      OzFeatureBackground.Instance.BackgroundThreadCPUAsync
        .RunJobAsync("OzDialerJob/waitForStop", waitForStop);
    }

    private void waitForStop()
    {
      var timeout = DateTime.Now.AddMinutes(2);
      while (true)
      {
        if (_tasksUnderSumbitById.Count == 0) { break; }
        _reportReceivedFlag.WaitOne(2000);
        if (timeout < OzDateTime.Now) { break; }
      }
      callOnLoadingFinished();
    }

    private bool requestStop()
    {
      var isRunningNow = _stopRequested;
      if (isRunningNow) { return false; }
      _stopRequested = true;
      _reportReceivedFlag.Set();
      return true;
    }

    #endregion

    #region Status and initialization """""""""""""""""""""""""""""""""""""""""""

    protected override bool HandleOnUpdated(OzUpdateEventType type)
    {
      switch (type)
      {
        case OzUpdateEventType.Loaded:
          taskManagerMakePersistent();
          generateTasksAsync();
          break;
        case OzUpdateEventType.ItemUnloaded:
          _taskManager.Clear();
          removeReports();
          break;
        case OzUpdateEventType.Updated:
          taskManagerMakePersistent();
          generateTasksAsync();
          reloadStatusAsync();
          break;
      }
      return true;
    }

    private void generateTasksAsync()
    {
      if (IsInitialized) { return; }
      callOnLoadingStarted("Initializing...");
      OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
        "OzDialerJob/generateTasks", generateTasks
      );
    }

    // This method runs in a background thread
    private void generateTasks()
    {
      try
      {
        if (IsInitialized) { return; }
        _taskManager.WaitForLoadCompleted();
        // this will upgrade the entity on next update
        if (upgradeIfNeeded()) { return; }
        generateTasksNow();
      }
      finally { callOnLoadingFinished(); }
    }

    private void reloadStatusAsync()
    {
      if (_isCompleted) { return; }
      if (!IsInitialized) { return; }
      callOnLoadingStarted("Loading...");
      OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
        "OzDialerJob/reloadStatus", reloadStatus
      );
    }

    // This method runs in a background thread
    private void reloadStatus()
    {
      try
      {
        if (!IsInitialized) { return; }
        _taskManager.WaitForLoadCompleted();
        if (SuccessCount > 0 || FailureCount > 0)
        {
          // if completed then skip reload while task manager is under delta
          if (IsCompleted) { return; }
        }
        if (IsInitialized && IsCompleted) { return; }
        reloadStatusNow();
      }
      finally { callOnLoadingFinished(); }
    }

    private void reloadStatusNow()
    {
      var tasks = _taskManager.Select().Query();
      var success = 0;
      var failure = 0;
      foreach (var task in tasks)
      {
        var message = task.Message;
        if (message == null) { continue; }
        var report = message.SubmitReport;
        if (report == null) { continue; }
        if (report.SubmitStatus == OzSubmitReport.SubmitStatusType.Submitted)
        { success++; }
        else { failure++; }
      }
      SuccessCount = success;
      FailureCount = failure;
      updateItemInManager();
    }

    private bool upgradeIfNeeded()
    {
      var hasChanged = false;
      if (upgradeFrom_10_3_183()) { hasChanged = true; }
      if (upgradeFrom_10_3_186()) { hasChanged = true; }
      return hasChanged;
    }

    private bool upgradeFrom_10_3_183()
    {
      // before 10.3.183 reports were generated when task processing was done
      if (SuccessCount < 1 && FailureCount < 1) { return false; }
      if (!IsCompleted) { return false; }
      if (!string.IsNullOrEmpty(ReportPathXml)) { return false; }
      if (!string.IsNullOrEmpty(ReportPathCsv)) { return false; }
      createReports();
      return true;
    }

    private bool upgradeFrom_10_3_186()
    {
      if (SuccessCount < 1 && FailureCount < 1) { return false; }
      if (!IsCompleted) { return false; }
      if (_isCompleted) { return false; }
      TaskCount = _taskManager.Count;
      _isCompleted = true;
      _taskManager.Clear();
      updateItemInManager();
      return true;
    }

    public OzDialerJob()
    {
      Job.Name = base.Name;
    }

    protected override void InitLoadedOrCreated(OzCreateAction createAction)
    {
      base.InitLoadedOrCreated(createAction);
      _reportReceivedFlag = new AutoResetEvent(false);
      _taskManager = new OzItemManager<OzMessageDeliveryTask>();
      _tasksUnderSumbitById = new ConcurrentDictionary<string, OzMessageDeliveryTask>();
      setupLogging();
    }

    public bool IsInitialized
    {
      get { return TaskCount > 0; }
    }

    public bool IsCompleted
    {
      get
      {
        if (_isCompleted) { return true; }
        return SuccessCount+FailureCount >= TaskCount;
      }
      private set { _isCompleted = true; }
    }

    [OzA_Details_ControlTable("Tasks", Label="Tasks", Section="Stats")]
    [DataMember(IsRequired=false)]
    public int TaskCount { get; private set; }

    private const string TaskCountAttrName = "Tasks";

    [DataMember(Name="SuccessCountInt", IsRequired=false)]
    public int SuccessCount { get; private set; }

    [DataMember(Name="FailedCountInt", IsRequired=false)]
    public int FailureCount { get; private set; }

    [Obsolete("Always returns 0. Exists only for compatibility reasons.")]
    [DataMember(Name="SuccessCount", EmitDefaultValue=false, IsRequired=false)]
    private double _successCountReturn0
    {
      get { return 0; }
      set
      {
        try { SuccessCount = (int)value; }
        catch (Exception) { }
      }
    }

    [Obsolete("Always returns 0. Exists only for compatibility reasons.")]
    [DataMember(Name="FailureCount", EmitDefaultValue=false, IsRequired=false)]
    private double _failureCountReturn0
    {
      get { return 0; }
      set
      {
        try { FailureCount = (int)value; }
        catch (Exception) { }
      }
    }

    [DataMember(IsRequired=false)]
    private bool _isCompleted;

    [DataMember(IsRequired=false)]
    public string ReportPathXml { get; private set; }

    [DataMember(IsRequired=false)]
    public string ReportPathCsv { get; private set; }

    public bool DonePopupMessageDeliveryStarted { get; set; }

    private bool _donePopupMessageDeliveryCompleted;

    public bool DonePopupMessageDeliveryCompleted
    {
      get { return _donePopupMessageDeliveryCompleted; }
      set
      {
        if (_donePopupMessageDeliveryCompleted != value)
        {
          _donePopupMessageDeliveryCompleted = value;
          if (_donePopupMessageDeliveryCompleted)
          {
            CallOnPropertyChanged("completed");
          }
        }
      }
    }
    #endregion

    #region Logging """""""""""""""""""""""""""""""""""""""""""""""""""""""""""""""

    private OzLogConsumerFile _logConsumer;

    protected override void SafeDispose()
    {
      requestStop();
      _tasksUnderSumbitById.Clear();
      disposeTaskManager();
      disposeJob();
      disposeReportReceivedFlag();
      unregisterLogConsumer();
      base.SafeDispose();
    }

    private void disposeTaskManager()
    {
      if (_taskManager == null) { return; }
      if (!IsInitialized) { _taskManager.Clear(); } // avoid file deletion when exists
      _taskManager.Dispose();
      _taskManager = null;
    }

    private void disposeJob()
    {
      if (_job == null) { return; }
      _job.Dispose();
      _job = null;
    }

    private void disposeReportReceivedFlag()
    {
      _reportReceivedFlag.Set();
      _reportReceivedFlag.Close();
    }

    private void setupLogging()
    {
      var sysName = base.Name + "_" + Created;
      M.LogSource = OzLogSource.Create(sysName);
      OzSystemLogger.ExcludeFromSyslog(M.LogSource);
      var config = new OzLogConsumerFileConfig();
      config.LogDirectory = OzSystemLogger.CreateDefaultLogDirectory(
        GetType()
      );
      config.LogFilename = CyneTraStrings.ToFileName(sysName) + ".txt";
      _logConsumer = new OzLogConsumerFile(config);
      OzSystemLogger.RegisterLogConsumer(M.LogSource, _logConsumer);
    }

    private void unregisterLogConsumer()
    {
      if (_logConsumer == null) { return; }
      OzSystemLogger.UnRegisterLogConsumer(_logConsumer);
    }

    public OzLogSource LogSource
    {
      get { return M.LogSource; }
    }
    #endregion
  }
}
