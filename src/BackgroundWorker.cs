using System;
using System.Threading;

namespace Argon
{
    /// <summary>
    /// A job for the BackgroundWorker.
    /// </summary>
    public class BackgroundWork
    {
        ThreadStart m_job;

        public BackgroundWork(ThreadStart job)
        {
            m_job = job;
        }

        public void Run()
        {
            m_job();
        }
    }

    /// <summary>
    /// Runs one BackgroundWork at a time on its own thread, which never keeps the process alive.
    /// </summary>
    public class BackgroundWorker
    {
        volatile bool m_exit;

        BackgroundWork m_work;

        AutoResetEvent m_evt_new_work = new AutoResetEvent(false);
        // Manual reset, so any thread may wait for the same job; set while no job runs.
        ManualResetEvent m_evt_work_done = new ManualResetEvent(true);

        public BackgroundWorker()
        {
            Thread thread = new Thread(new ThreadStart(Run));
            thread.IsBackground = true;
            thread.Start();
        }

        public void StartJob(BackgroundWork work)
        {
            WaitUntilDone();
            m_work = work;
            m_evt_work_done.Reset();
            m_evt_new_work.Set();
        }

        public void WaitUntilDone()
        {
            m_evt_work_done.WaitOne();
        }

        public void Quit()
        {
            WaitUntilDone();
            m_exit = true;
            m_evt_new_work.Set();
        }

        void Run()
        {
            while (true)
            {
                m_evt_new_work.WaitOne();
                if (m_exit)
                    break;

                try
                {
                    m_work.Run();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Background job failed:\n" + ex);
                }

                m_evt_work_done.Set();
            }
        }
    }
}
