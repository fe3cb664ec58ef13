/*
 * Creates, queries and removes Windows Task Scheduler entries kept in three folders under
 * "\CyviMex": recording tasks that run RadioRecorderLauncher.exe, playback tasks that run
 * CyviMex.exe, and wake tasks that run WakeUp.exe one minute before the target time.
 * AddRadioRecorderTask and AddPlayTask build a task name from the recording info, choose a trigger
 * from the program times and trigger type, store a comma-separated key=value description, register
 * the task, and may then register a wake task under the same name. Because the names match, the
 * delete and clearance methods can remove a task and its wake task together, or remove wake tasks
 * left without a live partner. Each method opens and disposes its own TaskService; the shared
 * state is the path fields plus the start and end margins, which AddRadioRecorderTask reads and in
 * some branches overwrites.
 */
using Microsoft.Win32.TaskScheduler;
using CyviMex.Radio;
using CyviMex.Share;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyviMex.Common
{
    /// <summary>
    /// Holds no scheduler connection between calls; every member that touches the scheduler creates
    /// a TaskService inside a using block, so the instance only carries folder names, executable
    /// paths and the two margins.
    /// </summary>
    class TaskScheduler
    {
        /// <summary>
        /// Folder paths are relative to the scheduler root and are joined with "\\" plus a task
        /// name to form full task paths. A recording or play task and its wake task share one name,
        /// so the same string addresses both folders.
        /// </summary>
        public string radioPlayFolder = @"\CyviMex\RadioPlay";
        public string radioRecorderFolder = @"\CyviMex\RadioRecorder";
        public string wakeupFolder = @"\CyviMex\WakeUp";

        /// <summary>
        /// Every executable path is fixed when the instance is created, from the process's current
        /// working directory rather than from where the running assembly sits, so the registered
        /// actions point at whatever directory was current at that moment.
        /// </summary>
        public string pathCyviMex = System.IO.Directory.GetCurrentDirectory() + @"\CyviMex.exe";
        public string pathRadioRecorder = System.IO.Directory.GetCurrentDirectory() + @"\RadioRecorderLauncher.exe";
        public string pathWakeup = System.IO.Directory.GetCurrentDirectory() + @"\WakeUp.exe";
        /// <summary>
        /// Used only by ExecuteTaskDelete and ExecuteTaskDeletePlay, which start this program as a
        /// separate process when in-process deletion fails.
        /// </summary>
        public string pathTaskDelete = System.IO.Directory.GetCurrentDirectory() + @"\TaskManager.exe";

        public const string appFolder = @"\CyviMex";
        /// <summary>
        /// Both margins are in seconds, since they are applied with AddSeconds. They are read from
        /// user settings once per instance; AddRadioRecorderTask lowers startMargin by 40 or sets
        /// it to 0 in some branches, and later calls on the same instance see the changed value.
        /// </summary>
        private int startMargin = CyviMex.Properties.Settings.Default.RadioReserveStartMargin;
        private int endMargin = CyviMex.Properties.Settings.Default.RadioReserveEndMargin;


        /// <summary>
        /// タスクを取得します。
        /// </summary>
        public Task GetTask(string name, string folder)
        {
            using (TaskService ts = new TaskService())
            {
                // The full path is folder + "\\" + name, e.g. name "abc" in wakeupFolder gives
                // "\CyviMex\WakeUp\abc".
                Task task = ts.GetTask(folder + "\\" + name);
                return task;
            }
        }
        /// <summary>
        /// WakeUpタスクを取得します。
        /// </summary>
        public Task GetWakeUpTask(string name)
        {
            return GetTask(name, this.wakeupFolder);
        }

        /// <summary>
        /// 指定フォルダにあるタスクの一覧を取得します。
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public TaskCollection GetAllTask(string folder)
        {

            // Gives the folder's task collection, or null when GetFolder returns null; the
            // deletion and clearance methods test for null before iterating.
            using (TaskService ts = new TaskService())
            {
                TaskFolder taskFolder = ts.GetFolder(folder);
                if (taskFolder != null)
                    return taskFolder.Tasks;
            }
            return null;
        }

        /// <summary>
        /// 実行中のタスクの一覧を取得します。
        /// </summary>
        public List<RunningTask> GetAllRunningTask(string folder)
        {
            // The result is never null: an absent folder or an exception during enumeration yields
            // an empty or partly filled list, and the exception is logged.
            List<RunningTask> runningTaskList = new List<RunningTask>();

            using (TaskService ts = new TaskService())
            {
                TaskFolder taskFolder = ts.GetFolder(folder);
                if (taskFolder != null)
                {
                    try
                    {
                        // Running tasks are listed across the whole scheduler, hidden ones
                        // included, and then kept only when the text of their Folder equals the
                        // folder argument by exact string comparison, so the argument must be
                        // spelled the same way.
                        foreach (RunningTask t in ts.GetRunningTasks(/*includeHidden*/true))
                        {
                            if (t != null)
                            {
                                //要注意：独自タスク以外の実行中タスクが取得される可能性を考慮する必要あり。
                                if (t.Folder.ToString() == folder)
                                {
                                    runningTaskList.Add(t);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorLogs.Write(e, "TaskScheduler.GetAllRunningTask");
                    }
                }
            }

            return runningTaskList;

        }

        /// <summary>
        /// 指定フォルダにタスクが存在しているかを返します。
        /// </summary>
        public bool IsTaskExist(string taskName, string folder)
        {
            // Returns true only when the folder exists, a task of that name exists in it, and the
            // task reports a next run time. A registered task whose NextRunTime is
            // DateTime.MinValue counts as absent, which ClearanceWakeUpTask relies on when
            // deciding whether a wake task still has a partner.
            using (TaskService ts = new TaskService())
            {
                TaskFolder taskFolder = ts.GetFolder(folder);
                if (taskFolder != null)
                {
                    if (taskFolder.Tasks.Exists(taskName))
                    {
                        Task task = ts.GetTask(folder + "\\" + taskName);

                        if (task.NextRunTime != DateTime.MinValue)
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// with WakeUpフォルダにタスクが存在しているかを返します。
        /// </summary>
        public bool IsWakeUpTaskExist(string taskName)
        {
            return IsTaskExist(taskName, this.wakeupFolder);
        }

        /// <summary>
        /// 指定フォルダにタスクが実行中かを返します。
        /// </summary>
        public bool IsRunningTaskExist(string taskName, string folder)
        {
            // Checks the State of the named task; every path except an existing task in the
            // Running state returns false.
            using (TaskService ts = new TaskService())
            {
                TaskFolder taskFolder = ts.GetFolder(folder);
                if (taskFolder != null)
                {
                    if (taskFolder.Tasks.Exists(taskName))
                    {
                        Task task = ts.GetTask(folder + "\\" + taskName);

                        // A Queued task gives false here, so a task waiting to start is not
                        // treated as running.
                        if (task.State == TaskState.Running)  //実行待ちはまだ実行中ではないと判断する
                            return true;
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// クリーニングを行います。
        /// </summary>
        public void DeleteRadioRecorderAllTask()
        {
            // Deletes each recording task together with its same-named wake task. If any deletion
            // throws, the loop stops and ExecuteTaskDeleteAll runs TaskManager.exe with "--all"
            // and waits for it to exit.
            TaskCollection tasks = GetAllTask(this.radioRecorderFolder);

            if (tasks != null)
            {
                try
                {
                    foreach (Task t in tasks)
                    {
                        DeleteRadioRecorderTask(t.Name);
                    }
                }
                catch
                {
                    ExecuteTaskDeleteAll();
                }
            }
        }

        /// <summary>
        /// 指定フォルダからタスクを削除します。
        /// </summary>
        public void DeleteTask(string taskName, string folder)
        {
            // A missing folder makes this a no-op. The false argument tells the library not to
            // throw when no task has that name, so deleting an already-removed task is harmless.
            using (TaskService ts = new TaskService())
            {
                TaskFolder taskFolder = ts.GetFolder(folder);
                if (taskFolder != null)
                {
                    taskFolder.DeleteTask(taskName, false);
                }
            }
        }
        /// <summary>
        /// Radio_Recorderフォルダ内のタスクを削除します。(Wake Upタスクも削除)
        /// </summary>
        public void DeleteRadioRecorderTask(string taskName)
        {
            // The recording task is removed first and then the wake task of the same name; the
            // wake folder is shared with play tasks, so any wake task bearing this name is removed
            // regardless of which task created it.
            DeleteTask(taskName, radioRecorderFolder);
            DeleteWakeUpTask(taskName);
        }
        /// <summary>
        /// クリーニングを行います。
        /// </summary>
        public void ClearanceRadioRecorderTask()
        {
            // Deletes every recording task whose NextRunTime is earlier than now, with its wake
            // task. A task that has no next run reports DateTime.MinValue, which is always earlier
            // than now, so it is deleted too. Unlike DeleteRadioRecorderAllTask there is no
            // TaskManager.exe fallback; an exception leaves this method.
            TaskCollection tasks = GetAllTask(this.radioRecorderFolder);

            if (tasks != null)
            {
                foreach (Task t in tasks)
                {
                    DateTime t1 = t.NextRunTime;
                    if (t.NextRunTime < DateTime.Now)   //有効期限が過ぎているタスクの削除
                    {
                        DeleteRadioRecorderTask(t.Name);
                    }
                }
            }
        }
        /// <summary>
        /// ラジオ録音タスクを追加します。
        /// </summary>
        public Task AddRadioRecorderTask(RadioRecordingInfo recordingInfo, string optons)
        {
            // Returns the registered task, or null when registration throws, because the exception
            // is caught below. Three cases decide the trigger: no end time, program already on
            // air, and a start still in the future.
            Task tsk = null;

            using (TaskService ts = new TaskService())
            {
                bool isaddWakeUpTask = true;

                // Overwrites the title on the caller's object, so the caller sees the cleaned
                // title afterwards and the name and description below are built from it.
                recordingInfo.program.Title = SpecialChars.Delete(recordingInfo.program.Title);

                TaskDefinition td = ts.NewTask();
                // InteractiveToken runs the task only while the user is logged on. WakeToRun lets
                // the scheduler wake the computer for the trigger, and StartWhenAvailable false
                // means a missed start is not run late, except in the time-free branch below,
                // which turns it on.
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StartWhenAvailable = false;
                td.Settings.WakeToRun = true;

                #region タスク記述  
                td.RegistrationInfo.Description = recordingInfo.description;
                td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo);
                #endregion

                #region タスク名  
                // The same name is used for the wake task, which is what lets
                // DeleteRadioRecorderTask and ClearanceWakeUpTask pair the two.
                string taskName = MakeRadioRecorderTaskName(recordingInfo);
                #endregion

                #region タスク フラグ  
                // Current time with the fractional second dropped, e.g. 10:15:30.750 becomes
                // 10:15:30. It serves as the start boundary of registration triggers and as "now"
                // when testing whether the program has begun.
                DateTime date2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);    //タスク登録する時刻
                // Defaults to the program length; each branch may replace it, and the final value
                // also becomes the task-wide ExecutionTimeLimit after the trigger section.
                TimeSpan waitTime = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                DateTime targetTime = recordingInfo.program.Starttime;
                DaysOfTheWeek targetDayOfTheWeek = recordingInfo.daysOfTheWeek;

                // An Endtime of DateTime.MinValue means no end time: a registration trigger fires
                // as soon as the task is registered, with a limit of about one day. Rebuilding the
                // TimeSpan from Days, Hours, Minutes and Seconds drops milliseconds, so it comes
                // out at 1.00:00:00 or one second more. No wake task is added, since the run is
                // immediate.
                if (recordingInfo.program.Endtime == DateTime.MinValue)
                {
                    RegistrationTrigger trigger = new RegistrationTrigger();
                    trigger.Enabled = true;
                    trigger.StartBoundary = date2;
                    TimeSpan ts2 = DateTime.Now.AddDays(1) - date2;
                    waitTime = new TimeSpan(ts2.Days, ts2.Hours, ts2.Minutes, ts2.Seconds);
                    trigger.ExecutionTimeLimit = waitTime;
                    td.Triggers.Add(trigger);

                    //タスク登録
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo);

                    isaddWakeUpTask = false;
                }
                else if (recordingInfo.program.Starttime <= date2 && date2 < recordingInfo.program.Endtime && !recordingInfo.station.isTimeFree)  //開始時刻が過ぎていたら
                {
                    RegistrationTrigger trigger = new RegistrationTrigger();
                    trigger.Enabled = true;
                    trigger.StartBoundary = date2;
                    TimeSpan ts2 = recordingInfo.program.Endtime - date2;
                    // The TimeSpan constructor accepts seconds above 59, so e.g. now 10:15:30, end
                    // 10:30:00 and endMargin 60 give ts2 14:30 and waitTime 0:14:90, i.e. 15:30.
                    // The "radiru" service gets 20 seconds more.
                    waitTime = new TimeSpan(ts2.Days, ts2.Hours, ts2.Minutes, ts2.Seconds + endMargin);
                    if (recordingInfo.station.Service == "radiru") waitTime = waitTime.Add(new TimeSpan(0, 0, 20));
                    trigger.ExecutionTimeLimit = waitTime;
                    td.Triggers.Add(trigger);
                    // The wake time for this branch would be now, but a wake task is added only if
                    // the weekly trigger below replaces targetTime.
                    targetTime = trigger.StartBoundary;

                    //再度有効にして登録する
                    if (recordingInfo.triggerType == TaskTriggerType.Weekly)
                    {
                        WeeklyTrigger trigger2 = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        trigger2.Enabled = true;
                        // Start moves earlier by startMargin and the limit stretches to end plus
                        // endMargin: start 21:00:00, end 21:30:00, startMargin 30 and endMargin 60
                        // give 20:59:30 and 31:30. For "radiru" the start moves 40 seconds later
                        // to 21:00:10, the limit shrinks by 20 to 31:10, and startMargin becomes
                        // −10.
                        trigger2.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);
                        waitTime = (Convert.ToDateTime(recordingInfo.program.Endtime).AddSeconds(endMargin)) - trigger2.StartBoundary;
                        trigger2.ExecutionTimeLimit = waitTime;
                        trigger2.DaysOfWeek = recordingInfo.daysOfTheWeek;
                        if (recordingInfo.station.Service == "radiru")
                        {
                            trigger2.StartBoundary = trigger2.StartBoundary.AddSeconds(40);
                            waitTime -= new TimeSpan(0, 0, 20);
                            trigger2.ExecutionTimeLimit = waitTime;
                            startMargin -= 40;
                        }
                        td.Triggers.Add(trigger2);
                        targetTime = trigger2.StartBoundary;
                        targetDayOfTheWeek = trigger2.DaysOfWeek;

                        isaddWakeUpTask = true;
                    }
                    else
                    {
                        // A one-shot recording that is already on air has no earlier start to
                        // allow for, so the margin passed to the launcher and written to the
                        // description is 0, and no wake task is made.
                        startMargin = 0;
                        isaddWakeUpTask = false;
                    }

                    //タスク登録
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"), startMargin);
                }
                else
                {
                    //開始時刻が今より先ならタスクを追加
                    switch (recordingInfo.triggerType)
                    {
                        case TaskTriggerType.Time:
                            // One-shot recording: the trigger starts startMargin seconds early and
                            // runs until endMargin seconds after the end. With start 06:00:00, end
                            // 06:30:00 and margins 30 and 60, the boundary is 05:59:30 and the
                            // limit 31:30.
                            TimeTrigger trigger3 = new TimeTrigger();
                            trigger3.Enabled = true;
                            trigger3.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);
                            waitTime = (Convert.ToDateTime(recordingInfo.program.Endtime).AddSeconds(endMargin)) - trigger3.StartBoundary;
                            trigger3.ExecutionTimeLimit = waitTime;
                            if (recordingInfo.station.Service == "radiru")
                            {
                                trigger3.StartBoundary = trigger3.StartBoundary.AddSeconds(40);
                                waitTime -= new TimeSpan(0, 0, 20);
                                trigger3.ExecutionTimeLimit = waitTime;
                                startMargin -= 40;
                            }
                            else if (recordingInfo.station.isTimeFree)  //時刻なしタイムフリー
                            {
                                trigger3.StartBoundary = recordingInfo.program.Endtime.AddMinutes(Properties.Settings.Default.TimeFreeReserveRecStartMargin);
                                waitTime = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                                trigger3.ExecutionTimeLimit = waitTime;

                                td.Settings.StartWhenAvailable = true;              //有効期限切れか (時間指定で予約録音時刻がPC起動時に起こったとき) 他 時刻なしタイムフリーの時に効果あり
                                startMargin = 0;
                            }
                            td.Triggers.Add(trigger3);
                            targetTime = trigger3.StartBoundary;
                            break;
                        case TaskTriggerType.Weekly:
                            // The constructor's Sunday is replaced by the requested days just
                            // below; the interval of 1 means every week.
                            WeeklyTrigger trigger4 = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                            trigger4.Enabled = true;
                            trigger4.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);
                            waitTime = (Convert.ToDateTime(recordingInfo.program.Endtime).AddSeconds(endMargin)) - trigger4.StartBoundary;
                            trigger4.ExecutionTimeLimit = waitTime;

                            trigger4.DaysOfWeek = recordingInfo.daysOfTheWeek;
                            if (recordingInfo.station.isTimeFree)   //曜日指定時刻なしタイムフリー
                            {
                                // Weekly time-free recording starts after the program end as in
                                // the Time case, but startMargin is set to the minutes setting
                                // itself and is passed on unchanged to the launcher and
                                // description.
                                trigger4.StartBoundary = recordingInfo.program.Endtime.AddMinutes(Properties.Settings.Default.TimeFreeReserveRecStartMargin);
                                startMargin = Properties.Settings.Default.TimeFreeReserveRecStartMargin;

                                // When the shifted start lands on another calendar day than the
                                // program start, the weekdays move one day forward: a Monday
                                // 23:00–23:55 program with a 10-minute setting starts Tuesday
                                // 00:05, so Monday becomes Tuesday.
                                if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != trigger4.StartBoundary.ToString("yyyyMMdd"))
                                {
                                    trigger4.DaysOfWeek = DisplaceTimeFreeDayOfWeek(recordingInfo.daysOfTheWeek);

                                }

                                waitTime = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                                trigger4.ExecutionTimeLimit = waitTime;
                            }
                            else
                            {
                                if (recordingInfo.station.Service == "radiru")
                                {
                                    trigger4.StartBoundary = trigger4.StartBoundary.AddSeconds(40);
                                    waitTime -= new TimeSpan(0, 0, 20);
                                    trigger4.ExecutionTimeLimit = waitTime;
                                    startMargin -= 40;
                                }


                                // The margins can push the boundary across midnight, so the
                                // weekdays must follow. Start Tuesday 00:00:10 with startMargin 30
                                // gives Monday 23:59:40; Starttime is later than the boundary, so
                                // days move one earlier and Tuesday becomes Monday. A boundary
                                // pushed into the next day, as the "radiru" +40 seconds can do,
                                // moves the days one later instead.
                                if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != trigger4.StartBoundary.ToString("yyyyMMdd"))
                                {
                                    if (recordingInfo.program.Starttime > trigger4.StartBoundary)
                                        trigger4.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, false);
                                    else
                                        trigger4.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, true);

                                }
                            }

                            td.Triggers.Add(trigger4);
                            // The wake task is scheduled from the trigger's adjusted start and
                            // days, so it follows any midnight shift made above.
                            targetTime = trigger4.StartBoundary;
                            targetDayOfTheWeek = trigger4.DaysOfWeek;
                            break;
                    }

                    //タスク登録
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"), startMargin);
                }

                //↑予約録音開始時刻
                //↓予約録音終了時刻
                td.Settings.ExecutionTimeLimit = waitTime;
                #endregion

                //タスク アクション
                string workingDirectory = System.IO.Path.GetDirectoryName(pathRadioRecorder); //CyviMex.exeディレクトリを指定
                // The launcher receives the final start margin ahead of the caller's options, e.g.
                // startMargin 30 and options "abc" become " --smargin 30 abc". Because the
                // branches above may have changed startMargin, this reflects the adjusted value,
                // such as −10 or 0.
                optons = " --smargin " + startMargin.ToString() + " " + optons;
                // The executable path is wrapped in double quotes so a directory containing spaces
                // stays one path on the command line.
                td.Actions.Add(new ExecAction(@"""" + pathRadioRecorder + @"""", optons, workingDirectory));

                #region 登録
                try
                {
                    // When the principal needs a password, the task is registered under the
                    // current user name with the Password logon type; otherwise the definition's
                    // own InteractiveToken principal is used with the library's default
                    // registration.
                    if (td.Principal.RequiresPassword())
                    {
                        string user1 = System.Environment.UserName;
                        string passw1 = "";
                        tsk = ts.RootFolder.RegisterTaskDefinition(radioRecorderFolder + "\\" + taskName, td,
                                TaskCreation.CreateOrUpdate,
                                user1,
                                passw1,
                                TaskLogonType.Password,
                                null);
                    }
                    else
                    {
                        tsk = ts.RootFolder.RegisterTaskDefinition(radioRecorderFolder + "\\" + taskName, td);
                    }
                    // Registration always creates the task; its enabled state is then taken from
                    // isActive, and the wake task receives the same flag.
                    tsk.Enabled = recordingInfo.isActive;   //XMLではisEnabledだが、TaskSchedulerではEnabled

                    // True for future-start triggers and for the weekly re-registration of an
                    // on-air program; false for the no-end-time case and a one-shot program
                    // already on air.
                    if (isaddWakeUpTask)
                        AddWakeUpTask(taskName, targetTime, recordingInfo.triggerType, targetDayOfTheWeek, recordingInfo.isActive);

                }
                catch (Exception)
                {
                }
                #endregion

            }
            return tsk;
        }

        /// <summary>
        /// 再生タスクを追加します。
        /// </summary>
        public Task AddPlayTask(RadioRecordingInfo recordingInfo, string optons)
        {
            // Registers a playback task that starts CyviMex.exe with the caller's options at the
            // program start, with no margins and no on-air case, and always adds a wake task that
            // passes the play flag. Returns null when registration throws.
            Task tsk = null;

            using (TaskService ts = new TaskService())
            {
                bool isaddWakeUpTask = true;

                TaskDefinition td = ts.NewTask();
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StartWhenAvailable = false;
                td.Settings.WakeToRun = true;

                #region タスク名  
                string taskName = MakeRadioRecorderTaskName(recordingInfo);
                #endregion

                #region タスク フラグ  
                DateTime date2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);    //タスク登録する時刻
                DateTime targetTime = recordingInfo.program.Starttime;
                DaysOfTheWeek targetDayOfTheWeek = recordingInfo.daysOfTheWeek;

                switch (recordingInfo.triggerType)
                {
                    case TaskTriggerType.Time:
                        TimeTrigger trigger3 = new TimeTrigger();
                        trigger3.Enabled = true;
                        trigger3.StartBoundary = recordingInfo.program.Starttime;
                        // A one-shot playback that was missed, for instance while the computer was
                        // off, is allowed to start once the scheduler can run it.
                        td.Settings.StartWhenAvailable = true;
                        td.Triggers.Add(trigger3);
                        targetTime = trigger3.StartBoundary;
                        break;
                    case TaskTriggerType.Weekly:
                        WeeklyTrigger trigger4 = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        trigger4.Enabled = true;
                        trigger4.StartBoundary = recordingInfo.program.Starttime;
                        trigger4.DaysOfWeek = recordingInfo.daysOfTheWeek;
                        if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != trigger4.StartBoundary.ToString("yyyyMMdd"))
                        {

                            if (recordingInfo.program.Starttime > trigger4.StartBoundary)
                                trigger4.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, false);
                            else
                                trigger4.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, true);

                        }
                        td.Triggers.Add(trigger4);
                        targetTime = trigger4.StartBoundary;
                        targetDayOfTheWeek = trigger4.DaysOfWeek;
                        break;
                }

                //タスク登録
                td.RegistrationInfo.Description = MakeRadioPlayDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"));

                //↑予約録音開始時刻
                //↓予約録音終了時刻
                td.Settings.AllowHardTerminate = false; //他アプリ起動中に重ならないようにCyviMexが終了できなくしている。
                // A zero limit means no execution time limit, and together with AllowHardTerminate
                // false the scheduler does not stop the playback process on its own.
                td.Settings.ExecutionTimeLimit = new TimeSpan(0, 0, 0);
                #endregion

                //タスク アクション
                string workingDirectory = System.IO.Path.GetDirectoryName(pathCyviMex); //CyviMex.exeディレクトリを指定
                td.Actions.Add(new ExecAction(@"""" + pathCyviMex + @"""", optons, workingDirectory));

                #region 登録
                try
                {
                    if (td.Principal.RequiresPassword())
                    {
                        string user1 = System.Environment.UserName;
                        string passw1 = "";
                        tsk = ts.RootFolder.RegisterTaskDefinition(radioPlayFolder + "\\" + taskName, td,
                                TaskCreation.CreateOrUpdate,
                                user1,
                                passw1,
                                TaskLogonType.Password,
                                null);
                    }
                    else
                    {
                        tsk = ts.RootFolder.RegisterTaskDefinition(radioPlayFolder + "\\" + taskName, td);
                    }
                    tsk.Enabled = recordingInfo.isActive;   //XMLではisEnabledだが、TaskSchedulerではEnabled

                    // isaddWakeUpTask is never set false in this method, so a wake task is
                    // attempted for every playback task; the final true makes WakeUp.exe receive
                    // "1".
                    if (isaddWakeUpTask)
                        AddWakeUpTask(taskName, targetTime, recordingInfo.triggerType, targetDayOfTheWeek, recordingInfo.isActive, true);

                }
                catch (Exception)
                {
                }
                #endregion

            }
            return tsk;
        }
        /// <summary>
        /// Radio_Player フォルダ内のタスクを削除します。
        /// </summary>
        public void DeleteRadioPlayTask(string taskName)
        {
            // Removes the playback task and then any wake task with the same name.
            DeleteTask(taskName, radioPlayFolder);
            DeleteWakeUpTask(taskName);
        }

        /// <summary>
        /// Radio_Player フォルダ内のタスクを削除します。
        /// </summary>
        public void DeleteRadioPlayAllTask()
        {
            // Deletes each playback task and its wake task; if a deletion throws,
            // ExecuteTaskDeletePlayAll starts TaskManager.exe with the argument text "--all
            // --play" and waits for it to exit.
            TaskCollection tasks = GetAllTask(this.radioPlayFolder);

            if (tasks != null)
            {
                try
                {
                    foreach (Task t in tasks)
                    {
                        DeleteRadioPlayTask(t.Name);
                    }
                }
                catch
                {
                    ExecuteTaskDeletePlayAll();
                }
            }
        }
        /// <summary>
        /// クリーニングを行います。
        /// </summary>
        public void ClearanceRadioPlayTask()
        {
            // Deletes every playback task whose NextRunTime is earlier than now, including tasks
            // with no next run, which report DateTime.MinValue; exceptions are not caught here.
            TaskCollection tasks = GetAllTask(this.radioPlayFolder);

            if (tasks != null)
            {
                foreach (Task t in tasks)
                {
                    DateTime t1 = t.NextRunTime;
                    if (t.NextRunTime < DateTime.Now)   //有効期限が過ぎているタスクの削除
                    {
                        DeleteRadioPlayTask(t.Name);
                    }
                }
            }
        }
        /// <summary>
        /// WakeUpタスクを追加します。
        /// </summary>
        public Task AddWakeUpTask(string taskName, DateTime startDateTime,
                    TaskTriggerType triggerType, DaysOfTheWeek daysOfTheWeek,
                    bool isActive, bool isPlay = false)

        {
            // Registers a short task in the wake folder that fires one minute before
            // startDateTime, e.g. 20:59:30 becomes 20:58:30, and can wake the computer. Both the
            // trigger and the task are limited to 10 seconds, and StartWhenAvailable lets a missed
            // wake run late. Only Time and Weekly produce a trigger. Returns null when
            // registration throws.
            Task tsk = null;

            using (TaskService ts = new TaskService())
            {

                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = "";

                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.ExecutionTimeLimit = new TimeSpan(0, 0, 10);
                td.Settings.StartWhenAvailable = true;
                td.Settings.WakeToRun = true;

                switch (triggerType)
                {
                    case TaskTriggerType.Time:

                        TimeTrigger trigger3 = new TimeTrigger();
                        trigger3.Enabled = true;
                        trigger3.StartBoundary = startDateTime.AddMinutes(-1);
                        trigger3.ExecutionTimeLimit = new TimeSpan(0, 0, 10);
                        td.Triggers.Add(trigger3);
                        break;
                    case TaskTriggerType.Weekly:
                        WeeklyTrigger trigger4 = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        trigger4.Enabled = true;
                        trigger4.StartBoundary = startDateTime.AddMinutes(-1);
                        trigger4.ExecutionTimeLimit = new TimeSpan(0, 0, 10);

                        // The days arrive already adjusted by the caller, so this trigger uses
                        // them as given.
                        trigger4.DaysOfWeek = daysOfTheWeek;
                        td.Triggers.Add(trigger4);
                        break;
                }

                //タスク アクション
                string workingDirectory = System.IO.Path.GetDirectoryName(pathWakeup); //app.exeディレクトリを指定
                // WakeUp.exe gets no arguments for recording wake tasks and the single argument
                // "1" for playback wake tasks.
                string options = null;
                if (isPlay)
                    options = "1";

                td.Actions.Add(new ExecAction(@"""" + pathWakeup + @"""", options, workingDirectory));

                #region 登録
                try
                {
                    if (td.Principal.RequiresPassword())
                    {
                        string user1 = System.Environment.UserName;
                        string passw1 = "";
                        tsk = ts.RootFolder.RegisterTaskDefinition(wakeupFolder + "\\" + taskName, td,
                                TaskCreation.CreateOrUpdate,
                                user1,
                                passw1,
                                TaskLogonType.Password,
                                null);
                    }
                    else
                    {
                        tsk = ts.RootFolder.RegisterTaskDefinition(wakeupFolder + "\\" + taskName, td);
                    }
                    // Enabled state mirrors the recording or playback task that requested this
                    // wake task.
                    tsk.Enabled = isActive;
                }
                catch
                {
                }
                #endregion

            }
            return tsk;
        }


        /// <summary>
        /// WakeUpフォルダ内のタスクを削除します。
        /// </summary>
        public void DeleteWakeUpTask(string taskName)
        {
            DeleteTask(taskName, this.wakeupFolder);
        }

        /// <summary>
        /// クリーニングを行います。
        /// </summary>
        public void ClearanceWakeUpTask()
        {
            // Removes wake tasks that are expired, or that no longer have a recording or playback
            // task of the same name with a next run. The partner check uses IsTaskExist, so a
            // partner that exists but reports no next run does not keep its wake task alive.
            TaskCollection tasks = GetAllTask(this.wakeupFolder);

            if (tasks != null)
            {
                foreach (Task t in tasks)
                {
                    // A wake task with no next run reports DateTime.MinValue and is deleted by
                    // this test.
                    if (t.NextRunTime < DateTime.Now)   //有効期限が過ぎているタスクの削除
                    {
                        DeleteWakeUpTask(t.Name);
                    }
                    else
                    {
                        if (!IsTaskExist(t.Name, radioRecorderFolder)
                            && !IsTaskExist(t.Name, radioPlayFolder))     //REC、再生タスクを削除したらWakeUpタスクを削除
                        {
                            DeleteWakeUpTask(t.Name);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 録音タスク情報からタスク名を作成する
        /// </summary>
        public string MakeRadioRecorderTaskName(RadioRecordingInfo recordingInfo)
        {
            // Builds "Service_StationId_Title_Start_End", each time as twelve digits in
            // yyyyMMddHHmm form. The title has special characters and the delimiter characters
            // removed and is cut to 64 characters, so underscores appear only as field separators.
            // Any exception is logged and the name built so far is returned, which may be empty.
            string taskName = "";
            try
            {
                #region 先頭,空白文字類を削除した番組名(デリミタ_は削除)
                string programTitleWithoutSpecialChars = SpecialChars.Delete(recordingInfo.program.Title);

                // #や_を排除
                char[] delimiterChars = { '_', ' ', '　', '#', '\r', '\n' };    //デリミタにしてある文字は消えます。
                // Aggregate applies Replace for each delimiter in turn, removing every occurrence
                // of each; "Morning Show #12" becomes "MorningShow12".
                programTitleWithoutSpecialChars = delimiterChars.Aggregate(programTitleWithoutSpecialChars, (s, c) => s.Replace(c.ToString(), ""));

                // 文字列が長いと実行時にタスクが消えるので短くする
                if (programTitleWithoutSpecialChars.Length > 64)
                    programTitleWithoutSpecialChars = programTitleWithoutSpecialChars.Substring(0, 64);
                #endregion

                if (recordingInfo.station.Service != null)
                    taskName += recordingInfo.station.Service;
                if (recordingInfo.station.Id != null)
                    taskName += "_" + recordingInfo.station.Id;
                // The test is on the original Title, while the cleaned and shortened text is what
                // gets appended.
                if (recordingInfo.program.Title != null)
                    taskName += "_" + programTitleWithoutSpecialChars;
                if (recordingInfo.program.Starttime != DateTime.MinValue)
                    taskName += "_" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmm");
                // Endtime is appended under the same Starttime test, so a name carries both times
                // or neither.
                if (recordingInfo.program.Starttime != DateTime.MinValue)
                    taskName += "_" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmm");
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "TaskScheduler.GetAllRunningTask");
            }
            return taskName;
        }

        /// <summary>
        /// ステーション情報からタスク名を作成する
        /// </summary>
        public string MakeRadioRecorderTaskName(RadioStation recordingInfo, DateTime startTime)
        {
            // Station-based variant: the station Name is cleaned and shortened like a title, and
            // only the start time follows, giving "Service_StationId_Name_Start".
            string taskName = "";
            try
            {
                #region 先頭,空白文字類を削除した番組名(デリミタ_は削除)
                string programTitleWithoutSpecialChars = SpecialChars.Delete(recordingInfo.Name);

                // #や_を排除
                char[] delimiterChars = { '_', ' ', '　', '#', '\r', '\n' };    //デリミタにしてある文字は消えます。
                programTitleWithoutSpecialChars = delimiterChars.Aggregate(programTitleWithoutSpecialChars, (s, c) => s.Replace(c.ToString(), ""));

                // 文字列が長いと実行時にタスクが消えるので短くする
                if (programTitleWithoutSpecialChars.Length > 64)
                    programTitleWithoutSpecialChars = programTitleWithoutSpecialChars.Substring(0, 64);
                #endregion

                if (recordingInfo.Service != null)
                    taskName += recordingInfo.Service;
                if (recordingInfo.Id != null)
                    taskName += "_" + recordingInfo.Id;
                if (programTitleWithoutSpecialChars != null)
                    taskName += "_" + programTitleWithoutSpecialChars;
                if (startTime != DateTime.MinValue)
                    taskName += "_" + startTime.ToString("yyyyMMddHHmm");
            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "TaskScheduler.GetAllRunningTask");
            }
            return taskName;
        }

        /// <summary>
        /// タスク状態を文字列で取得する
        /// </summary>
        public string GetStateText(TaskState state)
        {
            // Maps scheduler states to the Japanese labels used in the interface, with Running
            // shown as recording in progress; any state not listed yields an empty string.
            string text = "";
            switch (state)
            {
                case TaskState.Ready:
                    text = "有効";
                    break;
                case TaskState.Disabled:
                    text = "無効";
                    break;
                case TaskState.Queued:
                    text = "待ち";
                    break;
                case TaskState.Running:
                    text = "録音中";
                    break;

                case TaskState.Unknown:
                    text = "不明";
                    break;
            }
            return text;
        }

        /// <summary>
        /// トリガータイプを文字列で取得する
        /// </summary>
        public string GetTriggerTypeText(Trigger trigger)
        {
            // Registration and Time triggers both map to the one-time label, Weekly lists its days
            // through GetJPDayOfWeek, Daily and Monthly get fixed labels, and any other type
            // yields an empty string.
            string text = "";
            switch (trigger.TriggerType)
            {
                case TaskTriggerType.Registration:
                    text = "１回";
                    break;
                case TaskTriggerType.Time:
                    text = "１回";
                    break;
                case TaskTriggerType.Weekly:
                    // The cast succeeds for a trigger that reports the Weekly type, which is how
                    // GetJPDayOfWeek gets the days set on it.
                    var trigger2 = trigger as WeeklyTrigger;
                    text = GetJPDayOfWeek(trigger2.DaysOfWeek);
                    break;
                case TaskTriggerType.Daily:
                    text = "毎日";
                    break;

                case TaskTriggerType.Monthly:
                    text = "毎月";
                    break;
            }
            return text;
        }

        /// <summary>
        /// 曜日をカンマ区切り文字列で取得する
        /// </summary>
        private string GetJPDayOfWeek(DaysOfTheWeek daysOfTheWeek)
        {
            // Relies on the flags format of the enum: Monday|Wednesday formats as "Monday,
            // Wednesday" and becomes "月水", every day at once formats as "AllDays" and becomes the
            // full-week label, and a zero value formats as "0", which matches no case and gives an
            // empty string.
            string text = "";
            string[] array = daysOfTheWeek.ToString("f").Split(',');
            foreach (string value in array)
            {
                switch (value.Trim())
                {
                    case "Monday":
                        text += "月";
                        break;
                    case "Tuesday":
                        text += "火";
                        break;
                    case "Wednesday":
                        text += "水";
                        break;
                    case "Thursday":
                        text += "木";
                        break;
                    case "Friday":
                        text += "金";
                        break;
                    case "Saturday":
                        text += "土";
                        break;
                    case "Sunday":
                        text += "日";
                        break;
                    case "AllDays":
                        text += "月～日";
                        break;
                }
            }
            return text;
        }

        /// <summary>
        /// ずらした曜日
        /// </summary>
        public DaysOfTheWeek DisplaceDayOfWeek(DaysOfTheWeek daysOfTheWeek, bool after = false)
        {
            // Starts from an empty set, since AllDays XOR AllDays is zero, and moves each listed
            // day by one: after=false gives the previous day, so Monday|Saturday becomes
            // Sunday|Friday, while after=true gives the next day. AllDays is unchanged either way,
            // and a zero input returns zero.
            DaysOfTheWeek text = DaysOfTheWeek.AllDays ^ DaysOfTheWeek.AllDays;
            string[] array = daysOfTheWeek.ToString("f").Split(',');
            foreach (string value in array)
            {

                if (!after)
                {
                    switch (value.Trim())
                    {
                        case "Monday":
                            text |= DaysOfTheWeek.Sunday;
                            break;
                        case "Tuesday":
                            text |= DaysOfTheWeek.Monday;
                            break;
                        case "Wednesday":
                            text |= DaysOfTheWeek.Tuesday;
                            break;
                        case "Thursday":
                            text |= DaysOfTheWeek.Wednesday;
                            break;
                        case "Friday":
                            text |= DaysOfTheWeek.Thursday;
                            break;
                        case "Saturday":
                            text |= DaysOfTheWeek.Friday;
                            break;
                        case "Sunday":
                            text |= DaysOfTheWeek.Saturday;
                            break;
                        case "AllDays":
                            text |= DaysOfTheWeek.AllDays;
                            break;
                    }


                }
                else
                {
                    switch (value.Trim())
                    {
                        case "Monday":
                            text |= DaysOfTheWeek.Tuesday;
                            break;
                        case "Tuesday":
                            text |= DaysOfTheWeek.Wednesday;
                            break;
                        case "Wednesday":
                            text |= DaysOfTheWeek.Thursday;
                            break;
                        case "Thursday":
                            text |= DaysOfTheWeek.Friday;
                            break;
                        case "Friday":
                            text |= DaysOfTheWeek.Saturday;
                            break;
                        case "Saturday":
                            text |= DaysOfTheWeek.Sunday;
                            break;
                        case "Sunday":
                            text |= DaysOfTheWeek.Monday;
                            break;
                        case "AllDays":
                            text |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
            }
            return text;
        }
        /// <summary>
        /// ずらした曜日
        /// </summary>
        public DaysOfTheWeek DisplaceTimeFreeDayOfWeek(DaysOfTheWeek daysOfTheWeek, bool after = false)
        {
            // Same shifting as DisplaceDayOfWeek with the directions reversed: by default each day
            // moves one later, e.g. Monday becomes Tuesday, which matches a time-free start pushed
            // past midnight; after=true moves each day one earlier. AllDays stays unchanged.
            DaysOfTheWeek text = DaysOfTheWeek.AllDays ^ DaysOfTheWeek.AllDays;
            string[] array = daysOfTheWeek.ToString("f").Split(',');
            foreach (string value in array)
            {
                if (!after)
                {
                    switch (value.Trim())
                    {
                        case "Monday":
                            text |= DaysOfTheWeek.Tuesday;
                            break;
                        case "Tuesday":
                            text |= DaysOfTheWeek.Wednesday;
                            break;
                        case "Wednesday":
                            text |= DaysOfTheWeek.Thursday;
                            break;
                        case "Thursday":
                            text |= DaysOfTheWeek.Friday;
                            break;
                        case "Friday":
                            text |= DaysOfTheWeek.Saturday;
                            break;
                        case "Saturday":
                            text |= DaysOfTheWeek.Sunday;
                            break;
                        case "Sunday":
                            text |= DaysOfTheWeek.Monday;
                            break;
                        case "AllDays":
                            text |= DaysOfTheWeek.AllDays;
                            break;
                    }


                }
                else
                {
                    switch (value.Trim())
                    {
                        case "Monday":
                            text |= DaysOfTheWeek.Sunday;
                            break;
                        case "Tuesday":
                            text |= DaysOfTheWeek.Monday;
                            break;
                        case "Wednesday":
                            text |= DaysOfTheWeek.Tuesday;
                            break;
                        case "Thursday":
                            text |= DaysOfTheWeek.Wednesday;
                            break;
                        case "Friday":
                            text |= DaysOfTheWeek.Thursday;
                            break;
                        case "Saturday":
                            text |= DaysOfTheWeek.Friday;
                            break;
                        case "Sunday":
                            text |= DaysOfTheWeek.Saturday;
                            break;
                        case "AllDays":
                            text |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// 変更する前のタスク情報取得用。
        /// また、VBSからも取得できるようにするため、番組名は最後に配置。
        /// </summary>
        private string MakeRadioRecorderDescription(RadioRecordingInfo recordingInfo, string startTime = "", int startMargin = 0)
        {
            // Builds a comma-separated list starting with "Title=" and followed by Service,
            // AreaId, AreaName, StationId, StationName, Starttime, Endtime and StartMargin, then
            // bare markers such as TimeFree, GetTitle, Copy and Suspend plus optional Pfm,
            // CopyPath and CopyFormat values. Starttime, Endtime and StartMargin are always
            // written; any exception is logged and the text built so far is returned.
            string description = "";
            try
            {
                if (recordingInfo.program.Title != null)
                    description += "Title=" + recordingInfo.program.Title;

                if (recordingInfo.station.Service != null)
                    description += ",Service=" + recordingInfo.station.Service;
                if (recordingInfo.station.Area != null)
                    description += ",AreaId=" + recordingInfo.station.Area.Id;
                if (recordingInfo.station.Area != null)
                    description += ",AreaName=" + recordingInfo.station.Area.Name;
                if (recordingInfo.station.Id != null)
                    description += ",StationId=" + recordingInfo.station.Id;
                if (recordingInfo.station.Name != null)
                    description += ",StationName=" + recordingInfo.station.Name;

                // An explicit start string from the caller takes precedence; otherwise the program
                // start is formatted as yyyyMMddHHmmss.
                if (!string.IsNullOrEmpty(startTime))
                    description += ",Starttime=" + startTime;
                else
                {
                    if (recordingInfo.program.Starttime != null)
                        description += ",Starttime=" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss");
                }

                if (recordingInfo.program.Endtime != null)
                    description += ",Endtime=" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmmss");
                // Holds the margin the caller passes, which AddRadioRecorderTask may already have
                // adjusted to 0, to the minutes setting, or lowered by 40 seconds.
                description += ",StartMargin=" + startMargin.ToString();

                if (recordingInfo.station.isTimeFree)
                    description += ",TimeFree";
                if (!string.IsNullOrEmpty(recordingInfo.program.Pfm))
                    description += ",Pfm=" + recordingInfo.program.Pfm;

                if (recordingInfo.doGetTitle)
                    description += ",GetTitle";
                if (recordingInfo.doCopy)
                    description += ",Copy";
                if (!string.IsNullOrEmpty(recordingInfo.copyPath))
                    description += ",CopyPath=" + recordingInfo.copyPath;
                if (!string.IsNullOrEmpty(recordingInfo.copyFormat))
                    description += ",CopyFormat=" + recordingInfo.copyFormat;
                if (recordingInfo.doSuspend)
                    description += ",Suspend";

            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "TaskScheduler.GetAllRunningTask");
            }
            return description;
        }

        /// <summary>
        /// 変更する前のタスク情報取得用。
        /// また、VBSからも取得できるようにするため、番組名は最後に配置。
        /// </summary>
        private string MakeRadioPlayDescription(RadioRecordingInfo recordingInfo, string startTime = "")
        {
            // Same layout as the recording description up to Endtime, without StartMargin or any
            // of the option markers.
            string description = "";
            try
            {
                if (recordingInfo.program.Title != null)
                    description += "Title=" + recordingInfo.program.Title;

                if (recordingInfo.station.Service != null)
                    description += ",Service=" + recordingInfo.station.Service;
                if (recordingInfo.station.Area != null)
                    description += ",AreaId=" + recordingInfo.station.Area.Id;
                if (recordingInfo.station.Area != null)
                    description += ",AreaName=" + recordingInfo.station.Area.Name;
                if (recordingInfo.station.Id != null)
                    description += ",StationId=" + recordingInfo.station.Id;
                if (recordingInfo.station.Name != null)
                    description += ",StationName=" + recordingInfo.station.Name;

                if (!string.IsNullOrEmpty(startTime))
                    description += ",Starttime=" + startTime;
                else
                {
                    if (recordingInfo.program.Starttime != null)
                        description += ",Starttime=" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss");
                }

                description += ",Endtime=" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmmss");



            }
            catch (Exception e)
            {
                ErrorLogs.Write(e, "TaskScheduler.GetAllRunningTask");
            }
            return description;
        }




        /// <summary>
        /// Starts TaskManager.exe through the shell with taskName wrapped in double quotes, e.g.
        /// "abc" becomes "\"abc\"", and blocks until that process exits, so callers continue only
        /// after it is done.
        /// </summary>
        public void ExecuteTaskDelete(string taskName)
        {
            //TaskManager.exe TaskName
            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
            psInfo.UseShellExecute = true;
            psInfo.CreateNoWindow = true;
            psInfo.FileName = this.pathTaskDelete;
            psInfo.Arguments = @"""" + taskName + @"""";

            System.Diagnostics.Process p = System.Diagnostics.Process.Start(psInfo);
            p.WaitForExit();
        }

        public void ExecuteTaskDeleteAll()
        {
            // Passes "--all", which ExecuteTaskDelete wraps in double quotes before starting
            // TaskManager.exe.
            ExecuteTaskDelete("--all");
        }

        public void ExecuteTaskDeletePlay(string taskName)
        {
            //TaskManager.exe TaskName
            System.Diagnostics.ProcessStartInfo psInfo = new System.Diagnostics.ProcessStartInfo();
            psInfo.UseShellExecute = true;
            psInfo.CreateNoWindow = true;
            psInfo.FileName = this.pathTaskDelete;
            // The name and "--play" sit inside one pair of quotes, e.g. "abc" becomes "\"abc
            // --play\"".
            psInfo.Arguments = @"""" + taskName + @" --play""";

            System.Diagnostics.Process p = System.Diagnostics.Process.Start(psInfo);
            p.WaitForExit();
        }

        public void ExecuteTaskDeletePlayAll()
        {
            // Calls ExecuteTaskDelete, so the argument text handed to TaskManager.exe is "--all
            // --play" wrapped in one pair of double quotes.
            ExecuteTaskDelete("--all --play");
        }
    }
}
