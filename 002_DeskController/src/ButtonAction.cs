using System;
using System.Linq;
using System.Web;

namespace DeskController
{
    /// <summary>
    /// 出力はこのクラスを経由で行う
    /// </summary>
    public class ButtonAction {
        private object repleatLock = new object();
        public ButtonAction(ControllerNetwork n, MacroTask task, byte[] down, byte[] up) {
            this.nw = n;
            this.task = task;
            this.down = down;
            this.up = up;
        }

        public void Stop() {
            this.stop = true;
        }

        public void AppendTask(bool isdown) {
            if (this.stop)  return;

            if (this.task == MacroTask.Immediate) {
                // Immediate starts a new thread for every request, with no lock, count limit or
                // direction check.
                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ExecMacro));
                t.Start(isdown);
            }
            else {
                if (this.task == MacroTask.Exclude) {
                    // Exclude drops a request that repeats the last recorded direction, or when
                    // more than one macro is counted as running, so only state changes pass
                    // through.
                    if (this.last_is_down == isdown || this.taskcount > 1) {
                        return;
                    }
                }
                else {
                    // Queued mode accepts new requests until the running count reaches 100.
                    if (this.taskcount >= 100) {
                        return;
                    }
                }

                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ExecMacroRepeat));
                t.Start(isdown);
            }
        }

        /// <summary>
        /// マクロ実行ThreadStart
        /// </summary>
        private void ExecMacro(object o) {
            this.taskcount += 1;
            bool isDown = (bool)o;
            // The direction is recorded when the macro starts, before it finishes, and Exclude
            // compares new requests against it.
            this.last_is_down = isDown;

            this.nw.ExecMacro(isDown ? this.down : this.up);
            this.taskcount -= 1;
        }

        private void ExecMacroRepeat(object o) {
            // Repeat threads share one lock, so Exclude and Reserve macros run one at a time, and a
            // Stop issued while a thread waits here keeps its macro from running.
            lock (this.repleatLock) {
                if (this.stop)  return;
                ExecMacro(o);
            }
        }

        private ControllerNetwork nw;
        private byte[] up;
        private byte[] down;
        private MacroTask task;
        private bool last_is_down;
        private bool stop;
        private int taskcount;
    }

}
