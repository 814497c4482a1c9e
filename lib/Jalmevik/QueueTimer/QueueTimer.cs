/*
 * Runs groups of actions on timers through one serial queue per QueueTimer instance, so one
 * instance runs its actions one at a time. Each tick enqueues its group unless one of its actions
 * is already pending. A tick that finds no drain in progress runs the queue until it is empty. Run
 * times and the current action are reported through a status server shared by all instances,
 * started once in the static constructor, which gives each new connection a snapshot of every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using g;

namespace Jalmevik.QueueTimer
{
    public class QueueTimer : IDisposable
    {
        /// <summary>
        /// Holds every instance ever constructed. Dispose does not remove an instance, so it stays
        /// in the status snapshot.
        /// </summary>
        private static readonly List<QueueTimer> __qtimers;
        private static readonly bool __enabled;
        private static readonly bool __log;

        public bool UseFullName { get; set; } = false;
        private readonly List<Timer> __timers = new List<Timer>();
        private readonly List<Action> __actions = new List<Action>();
        /// <summary>
        /// One entry per queued action, holding its display name and last run time in milliseconds,
        /// in the order Queue was called.
        /// </summary>
        private readonly List<xdic> __all_actions = new List<xdic>();
        private volatile bool __running;
        private string __current_action = string.Empty;
        private int __id;

        private static readonly StatusServer.StatusServer __server;

        static QueueTimer()
        {
            __qtimers = new List<QueueTimer>();
            __server = new StatusServer.StatusServer();
            string[] args = Environment.GetCommandLineArgs();
            // --qtimer-disable turns every Queue call into a no-op, and --qtimer-log turns on
            // console logging.
            __enabled = !args.Contains("--qtimer-disable");
            __log = args.Contains("--qtimer-log");

            // Runs for each new status connection and appends one entry listing each instance's
            // id, its actions with their last run times, and its current action.
            StatusServer.StatusServer.__wss.OnConnect += delegate (List<xdic> list)
            {
                xdic tmp = new xdic() { { "type", "QueueTimer" } };
                var qlist = new List<xdic>();
                tmp["queue_list"] = qlist;

                foreach (var qt in __qtimers)
                {
                    qlist.Add(new xdic { { "id", qt.__id }, { "action_list", qt.__all_actions }, { "current", qt.__current_action } });
                }


                list.Add(tmp);
            };
            __server.start();
        }

        public QueueTimer()
        {
            __qtimers.Add(this);
            // Ids start at 1, since the first instance sees a count of 1 after adding itself.
            __id = __qtimers.Count;
        }

        public void Dispose()
        {
            while (__timers.Count > 0)
            {
                // Timers are disposed and removed from the front until none remain. Actions
                // already in the queue are not cleared.
                Timer t = __timers.ElementAt(0);
                t.Dispose();
                __timers.Remove(t);
            }
        }

        public void Queue(int duetime, int period, params Action[] actions)
        {
            if (!__enabled) return;

            __all_actions.AddRange(actions.Select(a => new xdic { { "name", getname(a) }, { "used", 0 } }));

            // Seconds become milliseconds: Queue(5, 60, a) first fires after 5000 ms, then every
            // 60000 ms. The whole action array is passed as the state.
            Timer t = new Timer(callback, actions, duetime * 1000, period * 1000);
            __timers.Add(t);
        }

        private string getname(Action action)
        {
            MethodInfo m = action.Method;
            string name;
            TitleAttribute tit;
            // A TitleAttribute on the method supplies the name. Otherwise the method name is used,
            // prefixed with the declaring type's full name and a dot when UseFullName is set, as
            // in A.B.Run.
            if ((tit = xapi.attr<TitleAttribute>(m, false)) != null)
            {
                name = tit.Title;
            }
            else
            {
                if (UseFullName)
                {
                    name = m.DeclaringType.FullName + ".";
                }
                else
                {
                    name = string.Empty;
                }

                name += m.Name;
            }

            return name;
        }

        /// <summary>
        /// Adds this timer's actions unless any one of them is already pending. If another tick is
        /// already draining, the actions are left for it. Otherwise this tick runs the queue in
        /// order until it is empty. The running flag is read and set under the queue's lock, so
        /// only one tick drains at a time and an action added before the drain ends is run by it.
        /// </summary>
        private void callback(object state)
        {
            Action[] actions = state as Action[];
            // The log label is the first action's name, with + appended when the group holds more
            // than one action.
            string actionName = getname(actions[0]);
            if (actions.Length > 1)
            {
                actionName += "+";
            }

            log(actionName, "准备定时执行...");

            lock (__actions)
            {
                bool exists = false;
                foreach (Action action in actions)
                {
                    if (__actions.Contains(action))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    __actions.AddRange(actions);
                }

                if (__running)
                {
                    log(actionName, "定时执行加入队列");
                    return;
                }

                __running = true;
            }

            log(actionName, "定时执行开始...");
            while (true)
            {
                log(actionName, string.Format("当前队列数量 {0}", __actions.Count));
                Action action;
                lock (__actions)
                {
                    if (__actions.Count == 0)
                    {
                        __running = false;
                        break;
                    }

                    // The action is read but left in the list until it finishes. A tick that
                    // arrives meanwhile still sees it as pending and does not add it twice.
                    action = __actions[0];
                }

                string name = getname(action);
                __current_action = name;

                log(name, "开始执行 ...");

                StatusServer.StatusServer.__wss.send(new xdic { { "type", "action start" }, { "id", __id }, { "name", name } });
                Stopwatch s = new Stopwatch();
                s.Start();

                string errorInfo = null;
                try
                {
                    action();
                }
                catch (Exception ex) { xerr.save(ex, true); errorInfo = ex.Message; }
                s.Stop();
                
                long used = s.ElapsedMilliseconds;
                // The time is stored on the first entry with this name, so actions that share a
                // name overwrite the same entry.
                __all_actions.Find(x => x.str("name") == name)["used"] = used;

                __current_action = string.Empty;
                StatusServer.StatusServer.__wss.send(new xdic { { "type", "action stop" }, { "id", __id }, { "name", name }, { "used", used } });

                lock (__actions)
                {
                    __actions.Remove(action);
                    log(name, "结束执行: " + (errorInfo ?? "SUCCESS"));
                }
            }

            log(actionName, "定时执行完毕" + Environment.NewLine);
        }

        private static void log(string text)
        {
            if (!__log) return;
            Console.WriteLine(DateTime.Now.ToString("yyMMdd HH:mm:ss") + " " + text);
        }

        private static void log(string name, string text) => log("[" + name + "] " + text);
    }
}
