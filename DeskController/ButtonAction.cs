using System;
using System.Linq;

namespace DeskController
{
    /// <summary>
    /// 出力はこのクラスを経由で行う
    /// </summary>
    public class ButtonAction {
        private object repeatLock = new object();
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
                System.Threading.Interlocked.Increment(ref this.taskcount);
                t.Start(isdown);
            }
            else {
                if (this.task == MacroTask.Exclude) {
                    // Exclude drops a request that repeats the last accepted direction, or when
                    // more than one request is waiting or running, so only state changes pass
                    // through.
                    if (this.last_is_down == isdown || this.taskcount > 1) {
                        return;
                    }
                    this.last_is_down = isdown;
                }
                else {
                    // Queued mode accepts new requests until 100 are waiting or running.
                    if (this.taskcount >= 100) {
                        return;
                    }
                }

                System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.ExecMacroRepeat));
                System.Threading.Interlocked.Increment(ref this.taskcount);
                t.Start(isdown);
            }
        }

        /// <summary>
        /// マクロ実行ThreadStart
        /// </summary>
        private void ExecMacro(object o) {
            bool isDown = (bool)o;
            // The direction is recorded again when the macro starts; Exclude has already recorded
            // it when the request was accepted.
            this.last_is_down = isDown;

            this.nw.ExecMacro(isDown ? this.down : this.up);
            System.Threading.Interlocked.Decrement(ref this.taskcount);
        }

        private void ExecMacroRepeat(object o) {
            // Repeat threads share one lock, so Exclude and Reserve macros run one at a time, and a
            // Stop issued while a thread waits here keeps its macro from running.
            lock (this.repeatLock) {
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
