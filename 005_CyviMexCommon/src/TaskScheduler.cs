/*
 * Manages the Windows Task Scheduler entries that start radio recording and playback at set times,
 * through the TaskScheduler managed wrapper. Recording and playback tasks live in separate
 * scheduler folders. Each can have a same-named wake task in a third folder that fires a minute
 * earlier with WakeToRun set. The add methods build a trigger from the program times and margins,
 * write the program details into the task description, register the task, then call AddWakeUpTask.
 * Delete and clearance methods remove a task together with its wake partner, and the Execute
 * methods fall back to an external deleter process.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using CyviMex.Radio;
using CyviMex.Share;
using TaskState = Microsoft.Win32.TaskScheduler.TaskState;
using TaskTriggerType = Microsoft.Win32.TaskScheduler.TaskTriggerType;

namespace CyviMex.Common
{
    /// <summary>
    /// A TaskService is opened inside each method and disposed when that method ends, so an
    /// instance holds only folder paths, executable paths and the two margins read from settings.
    /// </summary>
    class TaskScheduler
    {
        /// <summary>
        /// Scheduler folder paths, relative to the root. A wake task always carries the same name
        /// as the play or recording task it serves, and that shared name is how the delete and
        /// clearance methods find the pair.
        /// </summary>
        public string radioPlayFolder = @"\CyviMex\RadioPlay";
        public string radioRecorderFolder = @"\CyviMex\RadioRecorder";
        public string wakeupFolder = @"\CyviMex\WakeUp";

        /// <summary>
        /// Executable paths are built from the process's current directory at the moment the
        /// instance is created, so they point wherever that directory was at construction time.
        /// </summary>
        public string pathCyviMex = Directory.GetCurrentDirectory() + @"\CyviMex.exe";
        public string pathRadioRecorder = Directory.GetCurrentDirectory() + @"\RadioRecorderLauncher.exe";
        public string pathWakeup = Directory.GetCurrentDirectory() + @"\WakeUp.exe";
        /// <summary>
        /// pathTaskDelete is the external program that the Execute methods start, used when
        /// deleting tasks inside this process throws.
        /// </summary>
        public string pathTaskDelete = Directory.GetCurrentDirectory() + @"\TaskManager.exe";

        /// <summary>
        /// Margins in seconds, read from settings once per instance: startMargin moves a trigger
        /// earlier and endMargin extends the run past the program end. AddRadioRecorderTask
        /// rewrites startMargin in several branches, and because it is a field the new value stays
        /// for later calls on the same instance.
        /// </summary>
        int startMargin = Properties.Settings.Default.RadioReserveStartMargin;
        int endMargin = Properties.Settings.Default.RadioReserveEndMargin;

        /// <summary>
        /// Parent of the three task folders above.
        /// </summary>
        public const string appFolder = @"\CyviMex";

        /// <summary>
        /// Looks a task up by joining folder and name with a backslash, e.g. folder
        /// "\CyviMex\WakeUp" and name "abc" give the path "\CyviMex\WakeUp\abc".
        /// </summary>
        public Task GetTask(string name, string folder)
        {
            using (TaskService ts = new TaskService())
            {
                return ts.GetTask(folder + @"\" + name);
            }
        }

        public Task GetWakeUpTask(string name)
        {
            return GetTask(name, wakeupFolder);
        }

        /// <summary>
        /// Returns the task collection of a folder, or null when the folder is not found, so every
        /// caller checks for null before iterating.
        /// </summary>
        public TaskCollection GetAllTask(string folder)
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = ts.GetFolder(folder);
                if (tf != null)
                {
                    return tf.Tasks;
                }
                return null;
            }
        }

        /// <summary>
        /// Gathers the running tasks whose folder, as a string, equals the given path exactly. The
        /// folder lookup only decides whether to search. The running list itself comes from the
        /// whole service, hidden tasks included, and is filtered here. An exception while
        /// enumerating is logged, and whatever was gathered so far is returned. The result is
        /// therefore an empty list rather than null when the folder is missing.
        /// </summary>
        public List<RunningTask> GetAllRunningTask(string folder)
        {
            List<RunningTask> tasks = new List<RunningTask>();

            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = ts.GetFolder(folder);
                if (tf != null)
                {
                    try
                    {
                        IEnumerable<RunningTask> runningTasks = ts.GetRunningTasks(true);
                        foreach (RunningTask task in runningTasks)
                        {
                            if (task != null)
                            {
                                if (task.Folder.ToString() == folder)
                                {
                                    tasks.Add(task);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Counts a task as present only when it exists and has a next run time. A task whose
        /// NextRunTime is DateTime.MinValue reports false, the same as a missing task or a missing
        /// folder. ClearanceWakeUpTask relies on this to drop wake tasks whose partner will not run
        /// again.
        /// </summary>
        public bool IsTaskExist(string taskName, string folder)
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = ts.GetFolder(folder);
                if (tf != null)
                {
                    if (tf.Tasks.Exists(taskName))
                    {
                        if (ts.GetTask(folder + @"\" + taskName).NextRunTime == DateTime.MinValue)
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
        }

        public bool IsWakeUpTaskExist(string taskName)
        {
            return IsTaskExist(taskName, wakeupFolder);
        }

        /// <summary>
        /// True only when the folder exists, the task exists in it and its current state is
        /// Running; every other case gives false.
        /// </summary>
        public bool IsRunningTaskExist(string taskName, string folder)
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = ts.GetFolder(folder);
                if (tf != null)
                {
                    if (tf.Tasks.Exists(taskName))
                    {
                        if (ts.GetTask(folder + @"\" + taskName).State == TaskState.Running)
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes every recording task along with its wake task. If enumerating or deleting
        /// throws, the loop is abandoned and the external deleter is run with --all. That call
        /// blocks until the deleter process exits.
        /// </summary>
        public void DeleteRadioRecorderAllTask()
        {
            TaskCollection tc = GetAllTask(radioRecorderFolder);
            if (tc != null)
            {
                try
                {
                    foreach (Task task in tc)
                    {
                        DeleteRadioRecorderTask(task.Name);
                    }
                }
                catch
                {
                    ExecuteTaskDeleteAll();
                }
            }
        }

        /// <summary>
        /// Deletes one task by name, ignoring a missing folder. The false argument tells the
        /// library not to throw when the task is absent, so deleting the same name twice does no
        /// harm.
        /// </summary>
        public void DeleteTask(string taskName, string folder)
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = ts.GetFolder(folder);
                if (tf != null)
                {
                    tf.DeleteTask(taskName, false);
                }
            }
        }

        /// <summary>
        /// The recording task goes first and then its same-named wake task, so a wake task is not
        /// left behind for a deleted recording.
        /// </summary>
        public void DeleteRadioRecorderTask(string taskName)
        {
            DeleteTask(taskName, radioRecorderFolder);
            DeleteWakeUpTask(taskName);
        }

        /// <summary>
        /// Deletes recording tasks whose next run is before now, together with their wake tasks. A
        /// task with no further run reports DateTime.MinValue, which is also earlier than now, so
        /// finished one-time tasks are removed as well.
        /// </summary>
        public void ClearanceRadioRecorderTask()
        {
            TaskCollection tc = GetAllTask(radioRecorderFolder);
            if (tc != null)
            {
                foreach (Task task in tc)
                {
                    if (task.NextRunTime < DateTime.Now)
                    {
                        DeleteRadioRecorderTask(task.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a recording task that runs the recorder launcher, picking the trigger from the
        /// program times. With no end time, the run starts now. A program already on air starts now
        /// for the time left. Otherwise a one-time or weekly trigger starts startMargin seconds
        /// early. ts2 carries the run length and startMargin the margin handed to the launcher,
        /// while wakeupStartTime and wakeuptDoW schedule the wake task. Returns the registered
        /// task, or null when registration throws.
        /// </summary>
        public Task AddRadioRecorderTask(RadioRecordingInfo recordingInfo, string optons)
        {
            Task retTask = null;

            using (TaskService ts = new TaskService())
            {
                bool addWakeUpTask = true;

                //タスク名デリート
                recordingInfo.program.Title = SpecialChars.Delete(recordingInfo.program.Title);

                // The task runs under the logged-on user's token, keeps running on battery and may
                // wake the computer. StartWhenAvailable starts off, so a missed recording is not
                // begun late; only the time-free branch turns it on.
                TaskDefinition td = ts.NewTask();
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StartWhenAvailable = false;
                td.Settings.WakeToRun = true;

                td.RegistrationInfo.Description = recordingInfo.description;
                td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, "", 0);

                // The wake task is registered under this same name, which is how recording and
                // wake tasks find each other later.
                string taskName = MakeRadioRecorderTaskName(recordingInfo);

                // dtNow is the current time with milliseconds dropped, so the boundaries and spans
                // computed from it are whole seconds.
                DateTime dtNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                // ts2 begins as the program length and each branch replaces it. Whatever it holds
                // after the branches also becomes the task-wide ExecutionTimeLimit.
                TimeSpan ts2 = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                DateTime wakeupStartTime = recordingInfo.program.Starttime;

                DaysOfTheWeek wakeuptDoW = recordingInfo.daysOfTheWeek;

                //放送中にタスク作成された場合
                if (recordingInfo.program.Endtime == DateTime.MinValue)
                {
                    // Starts on registration with a one-day limit. DateTime.Now.AddDays(1) minus
                    // dtNow is one day plus the dropped milliseconds, and rebuilding it from days,
                    // hours, minutes and seconds cuts it to exactly 1.00:00:00. No wake task is
                    // made because the run begins immediately.
                    RegistrationTrigger rTrigger = new RegistrationTrigger();
                    rTrigger.Enabled = true;
                    rTrigger.StartBoundary = dtNow;

                    TimeSpan span = DateTime.Now.AddDays(1) - dtNow;
                    ts2 = new TimeSpan(span.Days, span.Hours, span.Minutes, span.Seconds); ;
                    rTrigger.ExecutionTimeLimit = ts2;

                    td.Triggers.Add(rTrigger);
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, "", 0);

                    addWakeUpTask = false;
                }
                //放送開始が過去＆放送終了が未来＆聴き逃しではない
                else if (recordingInfo.program.Starttime <= dtNow && dtNow < recordingInfo.program.Endtime && !recordingInfo.station.isTimeFree)
                {
                    RegistrationTrigger rTrigger = new RegistrationTrigger();
                    rTrigger.Enabled = true;
                    rTrigger.StartBoundary = dtNow;

                    // Runs from now until the program end plus endMargin seconds. The TimeSpan
                    // constructor accepts more than 59 seconds and carries them over. With now
                    // 20:15:00, end 21:00:00 and endMargin 30, the limit is 00:45:30; radiru adds
                    // 20 seconds, giving 00:45:50.
                    TimeSpan span = recordingInfo.program.Endtime - dtNow;
                    ts2 = new TimeSpan(span.Days, span.Hours, span.Minutes, span.Seconds + endMargin);
                    if (recordingInfo.station.Service == "radiru")
                    {
                        ts2 = ts2.Add(new TimeSpan(0, 0, 20));
                    }
                    rTrigger.ExecutionTimeLimit = ts2;

                    td.Triggers.Add(rTrigger);

                    wakeupStartTime = rTrigger.StartBoundary;

                    // A weekly program already on air gets two triggers: the immediate one, and a
                    // weekly one for the following weeks. Only the weekly one needs a wake task. A
                    // one-time program on air has its margin set to 0, so the launcher receives
                    // --smargin 0 for a start that is already now.
                    if (recordingInfo.triggerType == TaskTriggerType.Weekly)
                    {
                        WeeklyTrigger weeklyTrigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        weeklyTrigger.Enabled = true;
                        weeklyTrigger.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);

                        // With start 20:00:00, end 21:00:00, startMargin 60 and endMargin 30, the
                        // weekly trigger starts at 19:59:00 and runs for 01:01:30. For radiru it
                        // starts at 19:59:40 and runs 01:01:10, and startMargin becomes 20.
                        ts2 = recordingInfo.program.Endtime.AddSeconds(endMargin) - weeklyTrigger.StartBoundary;
                        weeklyTrigger.ExecutionTimeLimit = ts2;
                        weeklyTrigger.DaysOfWeek = recordingInfo.daysOfTheWeek;

                        if (recordingInfo.station.Service == "radiru")//らじるらじるは20秒放送が後ろへずれる為、補正
                        {
                            weeklyTrigger.StartBoundary = weeklyTrigger.StartBoundary.AddSeconds(40);
                            ts2 -= new TimeSpan(0, 0, 20);
                            weeklyTrigger.ExecutionTimeLimit = ts2;
                            startMargin -= 40;
                        }

                        td.Triggers.Add(weeklyTrigger);

                        wakeupStartTime = weeklyTrigger.StartBoundary;
                        wakeuptDoW = weeklyTrigger.DaysOfWeek;

                        addWakeUpTask = true;
                    }
                    else
                    {
                        startMargin = 0;
                        addWakeUpTask = false;
                    }

                    // The description records the program start, not the trigger start, alongside
                    // the margin actually in effect after the branch above.
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"), startMargin);
                }
                else
                {
                    // Future program: a one-time reservation uses a Time trigger and a recurring
                    // one a Weekly trigger. Any other trigger type adds no trigger and leaves ts2
                    // as the plain program length.
                    switch (recordingInfo.triggerType)
                    {
                        case TaskTriggerType.Time:
                            TimeTrigger timeTrigger = new TimeTrigger();
                            timeTrigger.Enabled = true;
                            // The start moves startMargin seconds earlier and the limit runs until
                            // endMargin seconds after the end. For a 20:00 to 21:00 program with
                            // startMargin 60 and endMargin 30, this gives a start of 19:59:00 and
                            // a limit of 01:01:30.
                            timeTrigger.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);
                            ts2 = recordingInfo.program.Endtime.AddSeconds(endMargin) - timeTrigger.StartBoundary;
                            timeTrigger.ExecutionTimeLimit = ts2;

                            if (recordingInfo.station.Service == "radiru" && !recordingInfo.station.isTimeFree)//らじるらじるは20秒放送が後ろへずれる為、補正
                            {
                                // Net effect: the start moves 40 seconds later and the limit
                                // shrinks by 20 seconds. In the example above that gives 19:59:40
                                // and 01:01:10, and startMargin 60 becomes the 20 passed through
                                // --smargin. A startMargin below 40 turns negative, meaning the
                                // trigger starts after the program start.
                                timeTrigger.StartBoundary = timeTrigger.StartBoundary.AddSeconds(40);
                                ts2 -= new TimeSpan(0, 0, 20);
                                timeTrigger.ExecutionTimeLimit = ts2;
                                startMargin -= 40;
                            }
                            else if (recordingInfo.station.isTimeFree)
                            {
                                // A time-free recording starts TimeFreeReserveRecStartMargin
                                // minutes after the program end, not before its start. It runs for
                                // the bare program length with no margins. StartWhenAvailable is
                                // turned on so a missed start still runs later, and the launcher
                                // receives --smargin 0.
                                timeTrigger.StartBoundary = recordingInfo.program.Endtime.AddMinutes(Properties.Settings.Default.TimeFreeReserveRecStartMargin);
                                ts2 = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                                timeTrigger.ExecutionTimeLimit = ts2;
                                td.Settings.StartWhenAvailable = true;
                                startMargin = 0;
                            }

                            td.Triggers.Add(timeTrigger);
                            // The wake task follows the final, adjusted boundary, not the raw
                            // program start.
                            wakeupStartTime = timeTrigger.StartBoundary;
                            break;

                        case TaskTriggerType.Weekly:
                            WeeklyTrigger weeklyTrigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                            weeklyTrigger.Enabled = true;
                            // Same start and limit arithmetic as the Time case, but repeated on
                            // the given weekdays every week.
                            weeklyTrigger.StartBoundary = recordingInfo.program.Starttime.AddSeconds(-startMargin);
                            ts2 = recordingInfo.program.Endtime.AddSeconds(endMargin) - weeklyTrigger.StartBoundary;
                            weeklyTrigger.ExecutionTimeLimit = ts2;
                            weeklyTrigger.DaysOfWeek = recordingInfo.daysOfTheWeek;

                            if (recordingInfo.station.isTimeFree)
                            {
                                // For time-free, the start is the program end plus the setting in
                                // minutes, and startMargin takes that same minute count. That
                                // count is what the description and --smargin then receive.
                                weeklyTrigger.StartBoundary = recordingInfo.program.Endtime.AddMinutes(Properties.Settings.Default.TimeFreeReserveRecStartMargin);
                                startMargin = Properties.Settings.Default.TimeFreeReserveRecStartMargin;

                                // If the time-free start falls on a different calendar date than
                                // the program start, the weekday set moves one day forward. For
                                // example, a Friday 23:30 to 24:00 program with a 30-minute
                                // setting starts on Saturday at 00:30, so Friday becomes Saturday.
                                if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != weeklyTrigger.StartBoundary.ToString("yyyyMMdd"))
                                {
                                    //日付が後ろにずれた場合
                                    weeklyTrigger.DaysOfWeek = DisplaceTimeFreeDayOfWeek(recordingInfo.daysOfTheWeek);
                                }

                                // Time-free runs last exactly the program length, so the
                                // margin-based limit computed above is replaced.
                                ts2 = recordingInfo.program.Endtime - recordingInfo.program.Starttime;
                                weeklyTrigger.ExecutionTimeLimit = ts2;
                            }
                            else
                            {
                                if (recordingInfo.station.Service == "radiru")//らじるらじるは20秒放送が後ろへずれる為、補正
                                {
                                    weeklyTrigger.StartBoundary = weeklyTrigger.StartBoundary.AddSeconds(40);
                                    ts2 -= new TimeSpan(0, 0, 20);
                                    weeklyTrigger.ExecutionTimeLimit = ts2;
                                    startMargin -= 40;
                                }

                                // When the adjusted start crosses midnight, the weekdays follow
                                // it. A Monday 00:00:30 program with startMargin 60 starts Sunday
                                // 23:59:30, earlier than the program, so Monday becomes Sunday. A
                                // radiru Tuesday 23:59:55 program with startMargin 30 starts
                                // Wednesday 00:00:05, later than the program, so Tuesday becomes
                                // Wednesday.
                                if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != weeklyTrigger.StartBoundary.ToString("yyyyMMdd"))
                                {
                                    //日付が後ろにずれた場合
                                    if (recordingInfo.program.Starttime > weeklyTrigger.StartBoundary)
                                    {
                                        weeklyTrigger.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek);
                                    }
                                    else
                                    {   //日付が前にずれた場合
                                        weeklyTrigger.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, true);
                                    }
                                }
                            }

                            td.Triggers.Add(weeklyTrigger);
                            wakeupStartTime = weeklyTrigger.StartBoundary;
                            wakeuptDoW = weeklyTrigger.DaysOfWeek;
                            break;
                    }

                    // The Starttime field is the program start; StartMargin tells how far the
                    // trigger was moved from it.
                    td.RegistrationInfo.Description = MakeRadioRecorderDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"), startMargin);
                }

                // The task-wide limit is the last run length computed above. For a weekly program
                // already on air, that is the weekly length, not the time remaining.
                td.Settings.ExecutionTimeLimit = ts2;

                string workingDirectory = Path.GetDirectoryName(pathRadioRecorder);
                // The margin in effect is put in front of the caller's options. For example,
                // startMargin 20 and options "X" give " --smargin 20 X".
                optons = " --smargin " + startMargin.ToString() + ' ' + optons;

                // The executable path is wrapped in quotes so a directory containing spaces still
                // forms one path.
                td.Actions.Add(new ExecAction('\"' + pathRadioRecorder + '\"', optons, workingDirectory));

                try
                {
                    // When the principal needs a password, the task is registered under the
                    // current user name with password logon, explicitly using CreateOrUpdate.
                    // Otherwise the plain overload is used. Both branches place the task under the
                    // recorder folder with the name built above.
                    if (td.Principal.RequiresPassword())
                    {
                        string id = Environment.UserName;
                        string pass = "";
                        retTask = ts.RootFolder.RegisterTaskDefinition(radioRecorderFolder + @"\" + taskName, td, TaskCreation.CreateOrUpdate, id, pass, TaskLogonType.Password);
                    }
                    else
                    {
                        retTask = ts.RootFolder.RegisterTaskDefinition(radioRecorderFolder + @"\" + taskName, td);
                    }

                    // The task is registered first and only then enabled or disabled from
                    // isActive, and the wake task gets the same flag. The wake task is created
                    // only after registration has succeeded.
                    retTask.Enabled = recordingInfo.isActive;

                    if (addWakeUpTask)
                    {
                        AddWakeUpTask(taskName, wakeupStartTime, recordingInfo.triggerType, wakeuptDoW, recordingInfo.isActive);
                    }
                    return retTask;
                }
                catch (Exception)
                {
                    // Any exception returns retTask. That is null if registration threw, or the
                    // registered task if enabling it or adding the wake task threw.
                    return retTask;
                }
            }
        }

        /// <summary>
        /// Creates a playback task that launches CyviMex itself at the program start, with an
        /// optional weekly repeat and a matching wake task.
        /// </summary>
        public Task AddPlayTask(RadioRecordingInfo recordingInfo, string optons)
        {
            // Registers a playback task that launches the main executable. Unlike recording, its
            // triggers start exactly at the program start with no margin. The wake task is
            // requested with isPlay set, so the wake program receives its play argument.
            Task retTask = null;

            using (TaskService ts = new TaskService())
            {
                bool addWakeUpTask = true;

                TaskDefinition td = ts.NewTask();
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StartWhenAvailable = false;
                td.Settings.WakeToRun = true;

                string taskName = MakeRadioRecorderTaskName(recordingInfo);

                DateTime wakeupStartTime = recordingInfo.program.Starttime;

                DaysOfTheWeek wakeuptDoW = recordingInfo.daysOfTheWeek;

                switch (recordingInfo.triggerType)
                {
                    case TaskTriggerType.Time:
                        TimeTrigger timeTrigger = new TimeTrigger();
                        timeTrigger.Enabled = true;
                        timeTrigger.StartBoundary = recordingInfo.program.Starttime;
                        // A one-time playback sets StartWhenAvailable, so if the computer missed
                        // the start time the task still runs once it can.
                        td.Settings.StartWhenAvailable = true;
                        td.Triggers.Add(timeTrigger);

                        wakeupStartTime = timeTrigger.StartBoundary;
                        break;

                    case TaskTriggerType.Weekly:
                        WeeklyTrigger weeklyTrigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        weeklyTrigger.Enabled = true;
                        weeklyTrigger.StartBoundary = recordingInfo.program.Starttime;
                        // The weekly trigger repeats on the caller's weekday set at the program's
                        // time of day.
                        weeklyTrigger.DaysOfWeek = recordingInfo.daysOfTheWeek;

                        if (recordingInfo.program.Starttime.ToString("yyyyMMdd") != weeklyTrigger.StartBoundary.ToString("yyyyMMdd"))
                        {
                            //日付が後ろにずれた場合
                            if (recordingInfo.program.Starttime > weeklyTrigger.StartBoundary)
                            {
                                weeklyTrigger.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek);
                            }
                            else
                            {   //日付が前にずれた場合
                                weeklyTrigger.DaysOfWeek = DisplaceDayOfWeek(recordingInfo.daysOfTheWeek, true);
                            }
                        }

                        td.Triggers.Add(weeklyTrigger);

                        wakeupStartTime = weeklyTrigger.StartBoundary;
                        wakeuptDoW = weeklyTrigger.DaysOfWeek;
                        break;
                }

                // The description is built from the program start and end only; it has no margin
                // and no recording flags.
                td.RegistrationInfo.Description = MakeRadioPlayDescription(recordingInfo, recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss"));

                // Playback has no run-time limit: a zero ExecutionTimeLimit means the task may run
                // indefinitely. With AllowHardTerminate false, the scheduler is not allowed to
                // kill the process by force.
                td.Settings.AllowHardTerminate = false;
                TimeSpan ts2 = new TimeSpan(0, 0, 0);
                td.Settings.ExecutionTimeLimit = ts2;

                string workingDirectory = Path.GetDirectoryName(pathCyviMex);

                // The caller's options are passed to the main executable unchanged.
                td.Actions.Add(new ExecAction('\"' + pathCyviMex + '\"', optons, workingDirectory));

                try
                {
                    if (td.Principal.RequiresPassword())
                    {
                        string id = Environment.UserName;
                        string pass = "";
                        // Same registration pattern as for recording, but placed under the play
                        // folder.
                        retTask = ts.RootFolder.RegisterTaskDefinition(radioPlayFolder + @"\" + taskName, td, TaskCreation.CreateOrUpdate, id, pass, TaskLogonType.Password);
                    }
                    else
                    {
                        retTask = ts.RootFolder.RegisterTaskDefinition(radioPlayFolder + @"\" + taskName, td);
                    }

                    // Enabled from isActive before the wake task is added; an exception here
                    // returns the already registered task.
                    retTask.Enabled = recordingInfo.isActive;

                    if (addWakeUpTask)
                    {
                        AddWakeUpTask(taskName, wakeupStartTime, recordingInfo.triggerType, wakeuptDoW, recordingInfo.isActive, true);
                    }
                    return retTask;
                }
                catch (Exception)
                {
                    return retTask;
                }
            }
        }

        /// <summary>
        /// Removes the play task, then its same-named wake task.
        /// </summary>
        public void DeleteRadioPlayTask(string taskName)
        {
            DeleteTask(taskName, radioPlayFolder);
            DeleteWakeUpTask(taskName);
        }

        /// <summary>
        /// Deletes every play task with its wake task. If enumerating or deleting throws, the
        /// external deleter is run with "--all --play" and this call waits for it.
        /// </summary>
        public void DeleteRadioPlayAllTask()
        {
            TaskCollection tc = GetAllTask(radioPlayFolder);
            if (tc != null)
            {
                try
                {
                    foreach (Task task in tc)
                    {
                        DeleteRadioPlayTask(task.Name);
                    }
                }
                catch
                {
                    ExecuteTaskDeletePlayAll();
                }
            }
        }

        /// <summary>
        /// Removes play tasks with no future run. As with recording, NextRunTime of
        /// DateTime.MinValue counts as earlier than now.
        /// </summary>
        public void ClearanceRadioPlayTask()
        {
            TaskCollection tc = GetAllTask(radioPlayFolder);
            if (tc != null)
            {
                foreach (Task task in tc)
                {
                    if (task.NextRunTime < DateTime.Now)
                    {
                        DeleteRadioPlayTask(task.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a short task in the wake folder, under the partner task's name, one minute
        /// before startDateTime with WakeToRun set, so a sleeping machine is up before the main
        /// task. For a weekly start of 19:59:40, the wake trigger fires at 19:58:40 on the same
        /// weekdays. Only the Time and Weekly types add a trigger. Registering under an existing
        /// name replaces that wake task. Returns null if registration throws.
        /// </summary>
        public Task AddWakeUpTask(string taskName, DateTime startDateTime, TaskTriggerType triggerType, DaysOfTheWeek daysOfTheWeek, bool isActive, bool isPlay = false)
        {
            Task retTask = null;

            using (TaskService ts = new TaskService())
            {
                TaskDefinition td = ts.NewTask();
                td.RegistrationInfo.Description = "";
                td.Principal.LogonType = TaskLogonType.InteractiveToken;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.DisallowStartIfOnBatteries = false;
                // Both the task and its trigger are limited to 10 seconds. StartWhenAvailable lets
                // a missed wake still run afterwards.
                td.Settings.ExecutionTimeLimit = new TimeSpan(0, 0, 10);
                td.Settings.StartWhenAvailable = true;
                td.Settings.WakeToRun = true;

                switch (triggerType)
                {
                    case TaskTriggerType.Time:
                        TimeTrigger timeTrigger = new TimeTrigger();
                        timeTrigger.Enabled = true;
                        timeTrigger.StartBoundary = startDateTime.AddMinutes(-1);
                        timeTrigger.ExecutionTimeLimit = new TimeSpan(0, 0, 10);
                        td.Triggers.Add(timeTrigger);
                        break;

                    case TaskTriggerType.Weekly:
                        WeeklyTrigger weeklyTrigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                        weeklyTrigger.Enabled = true;
                        weeklyTrigger.StartBoundary = startDateTime.AddMinutes(-1);
                        weeklyTrigger.ExecutionTimeLimit = new TimeSpan(0, 0, 10);
                        weeklyTrigger.DaysOfWeek = daysOfTheWeek;
                        td.Triggers.Add(weeklyTrigger);
                        break;
                }
                
                string workingDirectory = Path.GetDirectoryName(pathWakeup);

                // A wake task for playback passes "1" as its argument; a wake task for recording
                // passes none.
                string option = null;
                if (isPlay)
                {
                    option = "1";
                }

                td.Actions.Add(new ExecAction('\"' + pathWakeup + '\"', option, workingDirectory));

                try
                {
                    if (td.Principal.RequiresPassword())
                    {
                        string id = Environment.UserName;
                        string pass = "";
                        retTask = ts.RootFolder.RegisterTaskDefinition(wakeupFolder + @"\" + taskName, td, TaskCreation.CreateOrUpdate, id, pass, TaskLogonType.Password);
                    }
                    else
                    {
                        retTask = ts.RootFolder.RegisterTaskDefinition(wakeupFolder + @"\" + taskName, td);
                    }
                    // The enabled state mirrors that of the partner task as passed in by the
                    // caller.
                    retTask.Enabled = isActive;

                    return retTask;
                }
                catch
                {
                    return retTask;
                }
            }
        }

        /// <summary>
        /// Wake tasks are addressed by the partner's name, so this single call removes the wake
        /// task of either a play task or a recording task.
        /// </summary>
        public void DeleteWakeUpTask(string taskName)
        {
            DeleteTask(taskName, wakeupFolder);
        }

        /// <summary>
        /// Removes a wake task that has no future run, or whose partner has no pending run in
        /// either the recording folder or the play folder. Because IsTaskExist treats a task with
        /// no next run as missing, a wake task is dropped even while its finished partner is still
        /// listed.
        /// </summary>
        public void ClearanceWakeUpTask()
        {
            TaskCollection tc = GetAllTask(wakeupFolder);
            if (tc != null)
            {
                foreach (Task task in tc)
                {
                    if (task.NextRunTime < DateTime.Now) //過去日時の場合
                    {
                        DeleteWakeUpTask(task.Name);
                    }
                    else if (!IsTaskExist(task.Name, radioRecorderFolder))//無効なタスクの場合
                    {
                        // The recording folder is checked first; a wake task is deleted only when
                        // neither folder holds a pending task of that name.
                        if (!IsTaskExist(task.Name, radioPlayFolder))//無効なタスクの場合
                        {
                            DeleteWakeUpTask(task.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recタスク名作成
        /// </summary>
        public string MakeRadioRecorderTaskName(RadioRecordingInfo recordingInfo)
        {
            // Builds Service_Id_Title_Start_End, with both times formatted as yyyyMMddHHmm and
            // each part skipped when it is null or unset. The end time is appended under the same
            // start-time check. For example, service "svc", id "ST1" and title "Night Show #5"
            // from 21:00 to 22:00 give svc_ST1_NightShow5_<date>2100_<date>2200. Any exception is
            // logged, and the name built so far is returned, which may be partial or empty.
            string strTaskName = "";

            try
            {
                //保存ファイル名不正文字のチェック
                string title = SpecialChars.Delete(recordingInfo.program.Title);
                // Removes underscores, ASCII and full-width spaces, '#', CR and LF, so '_' appears
                // in the name only as a separator. The title is then cut to 64 characters.
                title = (new char[] { '_', ' ', '　', '#', '\r', '\n' }).Aggregate(title, (s, c) => s.Replace(c.ToString(), ""));
                if (title.Length > 64)
                {
                    title = title.Substring(0, 64);
                }

                if (recordingInfo.station.Service != null)
                {
                    strTaskName += recordingInfo.station.Service;
                }

                if (recordingInfo.station.Id != null)
                {
                    strTaskName += "_" + recordingInfo.station.Id;
                }

                if (recordingInfo.program.Title != null)
                {
                    strTaskName += "_" + title;
                }

                DateTime dateTime = recordingInfo.program.Starttime;
                if (dateTime != DateTime.MinValue)
                {
                    strTaskName += "_" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmm");
                }

                if (recordingInfo.program.Starttime != DateTime.MinValue)
                {
                    strTaskName += "_" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmm");
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
            }

            return strTaskName;
        }

        /// <summary>
        /// Recタスク名作成
        /// </summary>
        public string MakeRadioRecorderTaskName(RadioStation recordingInfo, DateTime startTime)
        {
            // Station-based variant: the station name takes the place of the program title, and
            // only the start time is appended, e.g. svc_ST1_StationName_<date>2100. It does not
            // match the program-based name of a task for the same station.
            string strTaskName = "";

            try
            {
                //保存ファイル名不正文字のチェック
                string title = SpecialChars.Delete(recordingInfo.Name);
                title = (new char[] { '_', ' ', '　', '#', '\r', '\n' }).Aggregate(title, (s, c) => s.Replace(c.ToString(), ""));
                if (title.Length > 64)
                {
                    title = title.Substring(0, 64);
                }

                if (recordingInfo.Service != null)
                {
                    strTaskName += recordingInfo.Service;
                }

                if (recordingInfo.Id != null)
                {
                    strTaskName += "_" + recordingInfo.Id;
                }

                if (title != null)
                {
                    strTaskName += "_" + title;
                }

                if (startTime != DateTime.MinValue)
                {
                    strTaskName += "_" + startTime.ToString("yyyyMMddHHmm");
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
            }

            return strTaskName;
        }

        /// <summary>
        /// Maps a task state to a Japanese label: enabled, disabled, waiting, recording or unknown.
        /// Any other state gives an empty string.
        /// </summary>
        public string GetStateText(TaskState state)
        {
            string retStr = "";
            switch (state)
            {
                case TaskState.Ready:
                    retStr = "有効";
                    break;

                case TaskState.Disabled:
                    retStr = "無効";
                    break;

                case TaskState.Queued:
                    retStr = "待ち";
                    break;

                case TaskState.Running:
                    retStr = "録音中";
                    break;

                case TaskState.Unknown:
                    retStr = "不明";
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Registration and Time triggers both read as once. A weekly trigger lists its weekdays,
        /// daily and monthly triggers get fixed labels, and every other type gives an empty string.
        /// </summary>
        public string GetTriggerTypeText(Trigger trigger)
        {
            string retStr = "";
            switch (trigger.TriggerType)
            {
                case TaskTriggerType.Registration:
                    retStr = "１回";
                    break;

                case TaskTriggerType.Time:
                    retStr = "１回";
                    break;

                case TaskTriggerType.Weekly:
                    var weeklyTrigger = trigger as WeeklyTrigger;
                    retStr = GetJPDayOfWeek(weeklyTrigger.DaysOfWeek);
                    break;

                case TaskTriggerType.Daily:
                    retStr = "毎日";

                    break;

                case TaskTriggerType.Monthly:
                    retStr = "毎月";
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Relies on the flags enum's string form, which lists the set day names separated by comma
        /// and space. For example, Monday|Friday becomes "Monday, Friday", then 月金. The exact
        /// AllDays value prints as the single name AllDays and becomes 月～日. Names are trimmed
        /// because of the space after each comma.
        /// </summary>
        private string GetJPDayOfWeek(DaysOfTheWeek daysOfTheWeek)
        {
            string retStr = "";

            string[] arr = daysOfTheWeek.ToString("").Split(',');
            foreach (string str in arr)
            {
                switch (str.Trim())
                {
                    case "Monday":
                        retStr += "月";
                        break;

                    case "Tuesday":
                        retStr += "火";
                        break;

                    case "Wednesday":
                        retStr += "水";
                        break;

                    case "Thursday":
                        retStr += "木";
                        break;

                    case "Friday":
                        retStr += "金";
                        break;

                    case "Saturday":
                        retStr += "土";
                        break;

                    case "Sunday":
                        retStr += "日";
                        break;

                    case "AllDays":
                        retStr += "月～日";
                        break;
                }
            }

            return retStr;
        }

        /// <summary>
        /// Shifts every set weekday by one day, wrapping around the week. By default each day moves
        /// one earlier (Monday→Sunday, Sunday→Saturday); with after true, each moves one later
        /// (Saturday→Sunday). AllDays stays AllDays. An empty set prints as "0", matches no case
        /// and comes back empty. Recording and playback call this when a weekly trigger's start
        /// crosses midnight away from the program's date.
        /// </summary>
        public DaysOfTheWeek DisplaceDayOfWeek(DaysOfTheWeek daysOfTheWeek, bool after = false)
        {
            DaysOfTheWeek retDoW = 0;

            string[] arr = daysOfTheWeek.ToString("").Split(',');

            foreach (string str in arr)
            {
                if (!after)
                {
                    switch (str.Trim())
                    {
                        case "Monday":
                            retDoW |= DaysOfTheWeek.Sunday;
                            break;

                        case "Tuesday":
                            retDoW |= DaysOfTheWeek.Monday;
                            break;

                        case "Wednesday":
                            retDoW |= DaysOfTheWeek.Tuesday;
                            break;

                        case "Thursday":
                            retDoW |= DaysOfTheWeek.Wednesday;
                            break;

                        case "Friday":
                            retDoW |= DaysOfTheWeek.Thursday;
                            break;

                        case "Saturday":
                            retDoW |= DaysOfTheWeek.Friday;
                            break;

                        case "Sunday":
                            retDoW |= DaysOfTheWeek.Saturday;
                            break;

                        case "AllDays":
                            retDoW |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
                else
                {
                    switch (str.Trim())
                    {
                        case "Monday":
                            retDoW |= DaysOfTheWeek.Tuesday;
                            break;

                        case "Tuesday":
                            retDoW |= DaysOfTheWeek.Wednesday;
                            break;

                        case "Wednesday":
                            retDoW |= DaysOfTheWeek.Thursday;
                            break;

                        case "Thursday":
                            retDoW |= DaysOfTheWeek.Friday;
                            break;

                        case "Friday":
                            retDoW |= DaysOfTheWeek.Saturday;
                            break;

                        case "Saturday":
                            retDoW |= DaysOfTheWeek.Sunday;
                            break;

                        case "Sunday":
                            retDoW |= DaysOfTheWeek.Monday;
                            break;

                        case "AllDays":
                            retDoW |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
            }

            return retDoW;
        }

        /// <summary>
        /// Same shift as DisplaceDayOfWeek with the directions swapped. The default moves each day
        /// one later (Friday→Saturday), and after true moves it one earlier (Monday→Sunday).
        /// AllDays and the empty set behave as in DisplaceDayOfWeek. AddRadioRecorderTask calls the
        /// default form when a time-free start falls on a different date than the program start.
        /// </summary>
        public DaysOfTheWeek DisplaceTimeFreeDayOfWeek(DaysOfTheWeek daysOfTheWeek, bool after = false)
        {
            DaysOfTheWeek retDoW = 0;

            string[] arr = daysOfTheWeek.ToString("").Split(',');

            foreach (string str in arr)
            {
                if (!after)
                {
                    switch (str.Trim())
                    {
                        case "Monday":
                            retDoW |= DaysOfTheWeek.Tuesday;
                            break;

                        case "Tuesday":
                            retDoW |= DaysOfTheWeek.Wednesday;
                            break;

                        case "Wednesday":
                            retDoW |= DaysOfTheWeek.Thursday;
                            break;

                        case "Thursday":
                            retDoW |= DaysOfTheWeek.Friday;
                            break;

                        case "Friday":
                            retDoW |= DaysOfTheWeek.Saturday;
                            break;

                        case "Saturday":
                            retDoW |= DaysOfTheWeek.Sunday;
                            break;

                        case "Sunday":
                            retDoW |= DaysOfTheWeek.Monday;
                            break;

                        case "AllDays":
                            retDoW |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
                else
                {
                    switch (str.Trim())
                    {
                        case "Monday":
                            retDoW |= DaysOfTheWeek.Sunday;
                            break;

                        case "Tuesday":
                            retDoW |= DaysOfTheWeek.Monday;
                            break;

                        case "Wednesday":
                            retDoW |= DaysOfTheWeek.Tuesday;
                            break;

                        case "Thursday":
                            retDoW |= DaysOfTheWeek.Wednesday;
                            break;

                        case "Friday":
                            retDoW |= DaysOfTheWeek.Thursday;
                            break;

                        case "Saturday":
                            retDoW |= DaysOfTheWeek.Friday;
                            break;

                        case "Sunday":
                            retDoW |= DaysOfTheWeek.Saturday;
                            break;

                        case "AllDays":
                            retDoW |= DaysOfTheWeek.AllDays;
                            break;
                    }
                }
            }

            return retDoW;
        }

        /// <summary>
        /// Serializes the recording as comma-separated Key=value pairs and bare flags in a fixed
        /// order: Title, Service, AreaId, AreaName, StationId, StationName, Starttime, Endtime and
        /// StartMargin. TimeFree, Pfm, GetTitle, Copy, CopyPath, CopyFormat and Suspend follow when
        /// set. Null text fields are skipped and values are inserted as they are. An exception is
        /// logged, and the text built so far is returned.
        /// </summary>
        string MakeRadioRecorderDescription(RadioRecordingInfo recordingInfo, string startTime = "", int startMargin = 0)
        {
            string retStr = "";

            try
            {
                if (recordingInfo.program.Title != null)
                {
                    retStr += "Title=" + recordingInfo.program.Title;
                }

                if (recordingInfo.station.Service != null)
                {
                    retStr += ",Service=" + recordingInfo.station.Service;
                }

                if (recordingInfo.station.Area != null)
                {
                    retStr += ",AreaId=" + recordingInfo.station.Area.Id;
                }
                if (recordingInfo.station.Area != null)
                {
                    retStr += ",AreaName=" + recordingInfo.station.Area.Name;
                }

                if (recordingInfo.station.Id != null)
                {
                    retStr += ",StationId=" + recordingInfo.station.Id;
                }
                if (recordingInfo.station.Name != null)
                {
                    retStr += ",StationName=" + recordingInfo.station.Name;
                }

                // Starttime uses the caller's string when one is given, else the program start in
                // the same format. The no-end-time branch passes an empty string and so reaches
                // the fallback.
                if (!string.IsNullOrEmpty(startTime))
                {
                    retStr += ",Starttime=" + startTime;
                }
                else
                {
                    retStr += ",Starttime=" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss");
                }
                // Endtime and StartMargin are always written. A program without an end time
                // therefore shows Endtime=00010101000000.
                retStr += ",Endtime=" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmmss");
                retStr += ",StartMargin=" + startMargin.ToString();

                if (recordingInfo.station.isTimeFree)
                {
                    retStr += ",TimeFree";
                }
                if (!String.IsNullOrEmpty(recordingInfo.program.Pfm))
                {
                    retStr += ",Pfm=" + recordingInfo.program.Pfm;
                }
                if (recordingInfo.doGetTitle)
                {
                    retStr += ",GetTitle";
                }

                if (recordingInfo.doCopy)
                {
                    retStr += ",Copy";
                }
                if (!String.IsNullOrEmpty(recordingInfo.copyPath))
                {
                    retStr += ",CopyPath=" + recordingInfo.copyPath;
                }
                if (!String.IsNullOrEmpty(recordingInfo.copyFormat))
                {
                    retStr += ",CopyFormat=" + recordingInfo.copyFormat;
                }

                if (recordingInfo.doSuspend)
                {
                    retStr += ",Suspend";
                }
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
            }

            return retStr;
        }

        /// <summary>
        /// Same layout as the recording description up to Endtime, without StartMargin or any of
        /// the recording flags.
        /// </summary>
        string MakeRadioPlayDescription(RadioRecordingInfo recordingInfo, string startTime = "")
        {
            string retStr = "";

            try
            {
                if (recordingInfo.program.Title != null)
                {
                    retStr += "Title=" + recordingInfo.program.Title;
                }

                if (recordingInfo.station.Service != null)
                {
                    retStr += ",Service=" + recordingInfo.station.Service;
                }

                if (recordingInfo.station.Area != null)
                {
                    retStr += ",AreaId=" + recordingInfo.station.Area.Id;
                }
                if (recordingInfo.station.Area != null)
                {
                    retStr += ",AreaName=" + recordingInfo.station.Area.Name;
                }

                if (recordingInfo.station.Id != null)
                {
                    retStr += ",StationId=" + recordingInfo.station.Id;
                }
                if (recordingInfo.station.Name != null)
                {
                    retStr += ",StationName=" + recordingInfo.station.Name;
                }

                if (!string.IsNullOrEmpty(startTime))
                {
                    retStr += ",Starttime=" + startTime;
                }
                else
                {
                    retStr += ",Starttime=" + recordingInfo.program.Starttime.ToString("yyyyMMddHHmmss");
                }

                retStr += ",Endtime=" + recordingInfo.program.Endtime.ToString("yyyyMMddHHmmss");
            }
            catch (Exception ex)
            {
                ErrorLogs.Write(ex, "TaskScheduler.GetAllRunningTask");
            }

            return retStr;
        }

        /// <summary>
        /// Starts the external deleter with the whole argument wrapped in one pair of quotes, then
        /// blocks until it exits. Because the quotes enclose everything, "--all --play" reaches the
        /// deleter as one single argument.
        /// </summary>
        public void ExecuteTaskDelete(string taskName)
        {
            //スケジュールに登録されているタスクを削除する添え字1番目にはタスク名を記入
            Process p = new Process();

            p.StartInfo.UseShellExecute = true;
            p.StartInfo.CreateNoWindow = true;

            p.StartInfo.FileName = pathTaskDelete;
            p.StartInfo.Arguments = '\"' + taskName + '\"';
            p.Start();

            p.WaitForExit();
        }

        /// <summary>
        /// Asks the deleter to remove all tasks; DeleteRadioRecorderAllTask calls this when
        /// in-process deletion throws.
        /// </summary>
        public void ExecuteTaskDeleteAll()
        {
            ExecuteTaskDelete("--all");
        }

        /// <summary>
        /// Same process setup, but the task name and " --play" travel inside the same quotes. For a
        /// task named abc, the argument is "abc --play".
        /// </summary>
        public void ExecuteTaskDeletePlay(string taskName)
        {
            //スケジュールに登録されているタスクを削除する添え字1番目にはタスク名を記入
            Process p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.FileName = pathTaskDelete;
            p.StartInfo.Arguments = '\"' + taskName + " --play" + '\"';
            p.Start();
            p.WaitForExit();
        }

        /// <summary>
        /// Asks the deleter to remove all play tasks; DeleteRadioPlayAllTask calls this when
        /// in-process deletion throws.
        /// </summary>
        public void ExecuteTaskDeletePlayAll()
        {
            ExecuteTaskDelete("--all --play");
        }
    }
}
