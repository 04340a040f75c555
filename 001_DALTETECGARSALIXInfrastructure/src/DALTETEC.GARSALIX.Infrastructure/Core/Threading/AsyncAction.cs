using System;
using System.Threading;
using DALTETEC.GARSALIX.Infrastructure.Threading;
using DALTETEC.GARSALIX.Infrastructure.MVVM;
namespace DALTETEC.GARSALIX.Infrastructure.Core.Threading
{/// <summary>
 /// AsyncAction class sets up a background thread for executing an action callback asynchronously.
 /// Only one thread runs the action at a time; the apartment state and priority of the
 /// thread can be configured.
 /// </summary>
    public class AsyncAction
    {
        Action<object> action;
        object arg;
        /// <summary>
        /// Guards the thread field, so only one worker is created at a time.
        /// </summary>
        object syncLock = new object();
        Thread thread;
        /// <summary>
        /// Unknown and Normal mean the thread keeps its default apartment and priority.
        /// </summary>
        ApartmentState threadApartmentState = ApartmentState.Unknown;
        ThreadPriority threadPriority = ThreadPriority.Normal;

        /// <summary>
        /// Creates an instance of AsyncAction.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        public AsyncAction(Action<object> action, object arg)
        {
            this.action = action;
            this.arg = arg;
        }

        /// <summary>
        /// Creates an instance of AsyncAction.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="arg"></param>
        /// <param name="threadApartmentState"></param>
        /// <param name="threadPriority"></param>
        public AsyncAction( Action<object> action, object arg,
            ApartmentState threadApartmentState,
            ThreadPriority threadPriority )
        {
            this.action = action;
            this.arg = arg;

            this.threadApartmentState = threadApartmentState;
            this.threadPriority = threadPriority;
        }

        /// <summary>
        /// Executes the asynchronous action.
        /// </summary>
        public void Execute()
        {
            // If a previous run is still in progress, this call is dropped, not queued.
            StartThread( () =>
            {
                try
                {
                    // Execute the action
                    if ( null != action )
                    {
                        action( arg );
                    }
                }
                finally
                {
                    // Remove current background thread
                    RemoveThread();
                }
            } );
        }

        private void StartThread( Action action )
        {
            lock ( syncLock )
            {
                // Start only if no other thread is already running this action
                if ( null == thread )
                {
                    // Here action is the wrapper passed in, which hides the field of the same
                    // name.
                    ThreadStart threadStart = new ThreadStart( action );
                    thread = new Thread( threadStart );
                    thread.IsBackground = true;

                    // Set thread properties (only if not default values)
                    if ( threadApartmentState != ApartmentState.Unknown )
                        thread.SetApartmentState( threadApartmentState );

                    if ( threadPriority != ThreadPriority.Normal )
                        thread.Priority = threadPriority;

                    // Start background thread
                    thread.Start();
                }
            }
        }

        private void RemoveThread()
        {
            lock ( syncLock )
            {
                // Reset the field, no need to join the thread, since it will be destroyed safely once it leaves this method
                thread = null;
            }
        }
    }
}
