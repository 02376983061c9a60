/*
 * Runs the elevated side of a request and reply exchange over a named pipe. It connects as a
 * client to the pipe named in Utilities.RUMNamedPipeName, reads one serialized RzProcess request
 * at a time, starts the process it describes, waits for it, and writes the same object back with
 * its exit code. The work happens on a background thread that OnIdle starts once Application.Run
 * has begun this context's message loop. When the pipe closes, breaks or delivers an unexpected
 * type, the thread ends and the whole process exits.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using Ixtelin.Emily.Common;

namespace Ixtelin.UpdateManager
{
    class AdminApplicationContext : ApplicationContext
    {
        #region Member Variables

        private Ixtelin.Emily.Common.ILogger _logger;
        /// <summary>
        /// Guards OnIdle, which Application.Idle raises each time the message queue empties, so the
        /// pipe thread is created only on the first call.
        /// </summary>
        private bool running;

        // IPC member variables
        private Thread RUMThread;

        #endregion

        #region Logic

        public AdminApplicationContext(Ixtelin.Emily.Common.ILogger aLogger)
        {
            _logger = aLogger;
            running = false;

            Application.Idle += OnIdle;
        }

        private void ProcessMessages()
        {
            RUMThread = new Thread(delegate(object o)
                {
                    bool bBreak = false;

                    try
                    {
                        NamedPipeClientStream pipe = new NamedPipeClientStream(Utilities.RUMNamedPipeName);
                        // Blocks, with no timeout, until the other side has created the server end
                        // of the pipe.
                        pipe.Connect();

                        while (!bBreak)
                        {
                            RzProcess cur_process = null;
                            try
                            {
                                var serializer = new BinaryFormatter();
                                serializer.Binder = new ProcessRequestBinder();
                                // The binder rejects every other type by throwing
                                // SerializationException, which ends the loop below.
                                cur_process = (RzProcess)serializer.Deserialize(pipe);

                                if (!cur_process.RunElevated)
                                {
                                    _logger.Debug("{0}: RunElevated should be true; something went awry: [{1}]",
                                            MethodBase.GetCurrentMethod().Name, cur_process.ToString());

                                    // The request is not run and gets no reply; the loop goes on
                                    // to read the next one.
                                    continue;
                                }

                                ProcessStartInfo psi = Utilities.MakeProcessStartInfo(cur_process.FileName, cur_process.Arguments,
                                    cur_process.WorkingDirectory, cur_process.RunElevated);

                                _logger.Debug("{0}: process start info: [{1}]", MethodBase.GetCurrentMethod().Name, psi.ToString());

                                using (Process process = Process.Start(psi))
                                {
                                    process.WaitForExit();

                                    // The reply is the request object itself, with Id set to 0 and
                                    // ExitCode filled in; a child that exits with 3 comes back
                                    // with ExitCode 3.
                                    cur_process.Id = 0;
                                    cur_process.ExitCode = process.ExitCode;
                                }

                                _logger.Debug("{0}: Returned from process: [{1}]", MethodBase.GetCurrentMethod().Name, cur_process.ToString());

                                serializer.Serialize(pipe, cur_process);
                                // Cleared before the drain wait so that a failure after this point
                                // does not send a second, failure reply for a request that was
                                // already answered.
                                cur_process = null;     // answered
                                pipe.WaitForPipeDrain();
                            }
                            catch (ObjectDisposedException e)
                            {
                                _logger.Debug("{0}: Server pipe closed; quitting this thread. [{1}]", MethodBase.GetCurrentMethod().Name,
                                    e.ToString());

                                bBreak = true;
                            }
                            catch (System.IO.IOException e)
                            {
                                _logger.Debug("{0}: Server pipe broke; quitting this thread. [{1}]", MethodBase.GetCurrentMethod().Name,
                                    e.ToString());

                                bBreak = true;
                            }
                            catch (SerializationException e)
                            {
                                _logger.Debug("{0}: Serialization error; quitting this thread. [{1}]", MethodBase.GetCurrentMethod().Name,
                                    e.ToString());

                                bBreak = true;
                            }
                            catch (Exception e)
                            {
                                _logger.Debug("{0}: Launching admin sub-process failed. [{1}]", MethodBase.GetCurrentMethod().Name, e.ToString());
                                // cur_process is still null when the failure came before or during
                                // reading the request, and in that case nothing is sent back.
                                if (cur_process != null)
                                {
                                    // The requesting side waits for its request to come back, so it returns with a failure exit code
                                    cur_process.Id = 0;
                                    cur_process.ExitCode = -1;
                                    new BinaryFormatter().Serialize(pipe, cur_process);
                                }
                                continue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                    }

                    // Reached when the loop ends or the connection fails; exiting the process also
                    // ends the message loop started by Application.Run.
                    Environment.Exit(0);
                }
            );

            RUMThread.Name = string.Format("RUMThread (ID: {0})", RUMThread.ManagedThreadId);
            RUMThread.Start(this);
        }

        private void OnIdle(object sender, EventArgs e)
        {
            if (!running)
            {
                running = true;
                ProcessMessages();
            }
        }
        #endregion

        // Restricts what may be deserialized from the pipe to the request type and plain values
        private sealed class ProcessRequestBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the type from the names in the stream; Type.GetType returns null for a
                // name it cannot load, which falls through to the throw.
                Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));

                // Accepts any type from RzProcess's assembly, string, and value types from the
                // core library such as int or bool; arrays, collections and everything else are
                // refused.
                if (type != null &&
                    (type.Assembly == typeof(RzProcess).Assembly ||
                     type == typeof(string) ||
                     (type.IsValueType && type.Assembly == typeof(object).Assembly)))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in request: " + typeName);
            }
        }
    }
}
