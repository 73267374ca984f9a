using System;
using System.Threading;

namespace Argon
{
    /// <summary>
    /// Runs game-state updates on a worker thread, one frame behind, with two render outputs
    /// swapped each frame.
    /// </summary>
    public class GameStateRunner
    {
        volatile bool m_exit;
        volatile bool m_job_started;

        GameStateInput m_state_input;
        GameState m_state;

        AutoResetEvent m_evt_new_work = new AutoResetEvent(false);
        AutoResetEvent m_evt_work_done = new AutoResetEvent(false);

        GameRenderOutput m_state_output_1 = new GameRenderOutput();
        GameRenderOutput m_state_output_2 = new GameRenderOutput();

        public GameStateRunner()
        {
            m_state = new GameStateMainMenu();
            Thread thread = new Thread(new ThreadStart(Run));
            thread.Start();
        }

        public void Quit()
        {
            // Waits for the running frame to finish before setting exit, so the worker is not
            // stopped mid-update.
            SyncJob();
            m_exit = true;
            m_evt_new_work.Set();
        }

        public GameRenderOutput Update(ref GameStateInput state_input)
        {
            // The worker must be idle before its input and buffers are touched.
            SyncJob();
            m_state_input = state_input;

            // After the swap the caller renders the output finished last frame while the worker
            // fills the other one.
            GameRenderOutput tmp = m_state_output_1;
            m_state_output_1 = m_state_output_2;
            m_state_output_2 = tmp;

            m_job_started = !m_exit;
            m_evt_new_work.Set();
            return m_state_output_1;
        }

        void Run()
        {
#if XBOX
            Thread cur_thread = Thread.CurrentThread;
            cur_thread.SetProcessorAffinity(new int[] { 4 });
#endif

            while (!m_exit)
            {
                m_evt_new_work.WaitOne();
                // Quit wakes the worker through the same event, so exit is checked again after
                // waking.
                if (m_exit)
                    break;

                try
                {
                    DateTime start_time = DateTime.Now;
                    m_state_output_2.Clear();
                    try
                    {
                        m_state.Update(m_state_input, m_state_output_2);
                    }
                    catch (GameStateChangeException change)
                    {
                        m_state.Deinit();
                        m_state = change.NewState;
                        if (m_state == null)
                        {
                            // No next state ends the worker; the frame still counts as done, and
                            // Update starts no more jobs, so the main thread never waits on it.
                            m_exit = true;
                            m_evt_work_done.Set();
                            break;
                        }
                        GC.Collect();
                    }
                    DateTime end_time = DateTime.Now;
                    m_state_output_2.time_game_update = (float)(end_time - start_time).TotalMilliseconds;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Game state update failed:\n" + ex);
                }

                // Signalled even when the update throws, so the main thread never blocks on a
                // failed frame.
                m_evt_work_done.Set();
            }

            try
            {
                m_state.Deinit();
            }
            catch
            {
            }
        }

        void SyncJob()
        {
            if (!m_job_started)
                return;

            m_evt_work_done.WaitOne();
            m_job_started = false;
        }
    }
}
