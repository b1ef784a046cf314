/*
 * Links two running viewer processes through a pair of named pipes so that commands made in one
 * are replayed in the other. Each process listens on an inbound server pipe whose name
 * GetNewPipeName derives from its data file. EstablishConnection opens an outbound client pipe to
 * the peer and sends a Connect command carrying this side's pipe name; the peer then dials back,
 * giving one pipe in each direction. ReadMessages reads incoming commands on the connection
 * callback's thread and passes them to UI-thread delegates, while SendCmd writes to the client
 * pipe. CmdInProgress and its event pace the reads, and several failure paths close both ends and
 * listen afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using System.Threading;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.UI;
using System.Runtime.Serialization;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net4
{
    public sealed class ComparisonPipe
    {
        /// <summary>
        /// Listening means the server pipe awaits a peer; Connecting means one half of the two-pipe
        /// link is being set up; Connected means this side has dialed out too. Stopped follows
        /// StopListening, and Failed means the server pipe could not be created.
        /// </summary>
        public enum ConnectionState
        {
            Stopped,
            Listening,
            Connecting,
            Connected,
            Failed
        }

        /// <summary>
        /// Limits what the formatter may build from pipe data to types from CompareCmd's own
        /// assembly, string, primitives and enums. An unresolvable name, or any other type, aborts
        /// deserialization with SerializationException, which ReadMessages logs before it
        /// continues.
        /// </summary>
        private sealed class CompareCmdBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null &&
                    (type.Assembly == typeof(CompareCmd).Assembly || type == typeof(string) || type.IsPrimitive || type.IsEnum))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type received");
            }
        }

        /// <summary>
        /// The same formatter serializes outgoing commands to _Client and deserializes incoming
        /// ones from _Server; the binder only acts on the reading side.
        /// </summary>
        private BinaryFormatter _Formatter = new BinaryFormatter { Binder = new CompareCmdBinder() };
        /// <summary>
        /// Inbound-only end this process listens on, replaced on each StartListening; its identity
        /// lets the connection callback tell a current wait from a stale one.
        /// </summary>
        private NamedPipeServerStream _Server;
        /// <summary>
        /// Outbound end to the peer's server, set only by EstablishConnection; while it is non-null
        /// a second EstablishConnection throws.
        /// </summary>
        private NamedPipeClientStream _Client;
        private Thread m_listenThread;
        /// <summary>
        /// Set by StopCompareServer to end the ReadMessages loop and make StartListening return
        /// without opening a pipe, which stops the restarts that follow failures.
        /// </summary>
        private bool _bShutdown;

        /// <summary>
        /// Signalled while no received command is in progress, and ReadMessages waits on it before
        /// each read. It is created in StartCompareServer and is null until then.
        /// </summary>
        private ManualResetEvent _CmdCompleteEvent; 
        private ConnectionState _State = ConnectionState.Stopped;

        /// <summary>
        /// Number of commands marked in progress; the CmdInProgress setter keeps it at zero or
        /// above.
        /// </summary>
        private int _cmdCount;  

        #region properties
        public delegate void CompareStateChangedDelegate();
        public CompareStateChangedDelegate CompareStateChanged { get; set; }

        public delegate void ProcessComapreCmdDelegate(CompareCmd cmd);
        /// <summary>
        /// Receives ordinary commands read from the peer; ProcessCompareCmdInViewer receives only
        /// the Connect notice raised when this side dials back in answer to a peer.
        /// </summary>
        public ProcessComapreCmdDelegate ProcessCompareCmd { get; set; }
        public ProcessComapreCmdDelegate ProcessCompareCmdInViewer { get; set; }

        public static ComparisonPipe Current
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Name of this process's own server pipe as built by GetNewPipeName, for example
        /// SDV_0_data.sdbz; it is also sent to the peer inside the Connect command.
        /// </summary>
        private String _PipeName { get; set; }

        public ConnectionState State
        {
            get
            {
                return _State;
            }
            set
            {
                // Only a real change is stored and reported. The handler is marshalled to the UI
                // thread through InvokeUiThread, since this setter also runs on pipe callback
                // threads.
                if (value != _State)
                {
                    _State = value;
                    if (CompareStateChanged != null)
                    {
                        UiProperties.Current.InvokeUiThread(delegate()
                        {
                            CompareStateChanged();
 
                        }, false); 
                    }
                }
            }
        }

        /// <summary>
        /// Works as a reference count over the completion event: the first true resets it, and each
        /// false lowers the count and sets the event again at zero. Example: true, true gives a
        /// count of 2 with the event reset; one false leaves 1 and it stays reset; a second false
        /// gives 0 and sets it. A surplus false is clamped back to 0.
        /// </summary>
        public bool CmdInProgress
        {
            get
            {
                return _cmdCount > 0;
            }
            set
            {
                if (value)
                {
                    if (_cmdCount == 0)
                    {
                        _CmdCompleteEvent.Reset();
                    }
                    _cmdCount++;
                }
                else
                {
                    _cmdCount--;
                    if (_cmdCount <= 0)
                    {
                        _CmdCompleteEvent.Set();
                        _cmdCount = 0;
                    }
			    }
            }
        }
        
        /// <summary>
        /// Created eagerly with the class; Current returns this single instance, so Current inside
        /// the class is this same object.
        /// </summary>
        private static readonly ComparisonPipe _Instance =
        new ComparisonPipe(); 
 
        #endregion

        #region public functions
        /// <summary>
        /// The pipe name must be chosen before StartListening runs. The event starts signalled with
        /// a zero count so the first read is not held back, and _bShutdown is cleared so a server
        /// that was stopped can be started again.
        /// </summary>
        public void StartCompareServer(String SDBZfilename)
        {
            _PipeName = GetNewPipeName(SDBZfilename);
            this._CmdCompleteEvent = new ManualResetEvent(false);
            this._CmdCompleteEvent.Set();
            this._cmdCount = 0;
            _bShutdown = false;
            // The thread only runs StartListening, which returns once the asynchronous wait has
            // begun; connection handling then continues in WaitForConnectionAsyncCallback.
            this.m_listenThread = new Thread(new ThreadStart(StartListening));
            this.m_listenThread.Start();
        }

        public void StopCompareServer()
        {
            // The flag is raised before the pipes close, so the ReadMessages loop ends and every
            // restart path that calls StartListening returns at once instead of reopening a pipe.
            _bShutdown = true;
            StopListening(); 
        }
        /// <summary>
        /// Returns without action after shutdown, or while a server is already waiting or
        /// mid-handshake, so repeated calls do not stack server pipes.
        /// </summary>
        public void StartListening()
        {
            if (_bShutdown)
            {
                return;
            }
            if (State == ConnectionState.Listening || State == ConnectionState.Connecting)
            {
                return;
            }

            try
            {
                // Inbound-only pipe that allows a single instance, opened asynchronously so that
                // waiting for a connection does not block this thread, with 2064-byte in and out
                // buffers.
                _Server = new NamedPipeServerStream(
                   _PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 2064, 2064);
                // The server itself is passed as the async state so the callback can check that it
                // is still the current _Server.
                _Server.BeginWaitForConnection(new AsyncCallback(WaitForConnectionAsyncCallback), _Server);
                State = ConnectionState.Listening;
                
            }
            catch (Exception ex)
            {
                // A server that cannot be made is not retried here; the next start tries again.
                DebugLog.Current.Write(DebugLog.EntryType.Error, ex.Message);
                StopListening();
                State = ConnectionState.Failed;
            }
        }

        /// <summary>
        /// Closes and clears both ends. It writes the state field directly, so Stopped is not
        /// reported through CompareStateChanged. It also releases one in-progress command, which
        /// sets the event at a count of zero; the null check covers calls made before
        /// StartCompareServer created the event.
        /// </summary>
        public void StopListening()
        {
            if (_Client != null)
            {
                _Client.Close();
                _Client = null;
            }

            if (_Server != null)
            {
                _Server.Close();
                _Server = null;
            }
            _State = ConnectionState.Stopped;
            if (_CmdCompleteEvent != null)
                this.CmdInProgress = false;
        }

        void WaitForConnectionAsyncCallback(IAsyncResult result)
        {
            // A wait begun on a server that was closed and replaced since then is left alone.
            if (result.AsyncState != _Server)
                return;
            try
            {
                _Server.EndWaitForConnection(result);
                Console.WriteLine("Client connected.");
                // Listening becomes Connecting when a peer dials in first. Connecting becomes
                // Connected when this side's own dial-out is still mid-handshake as the peer dials
                // back. Any other state is kept, and ReadMessages then runs on this callback
                // thread while the peer stays connected.
                if (State == ConnectionState.Listening)
                {
                    State = ConnectionState.Connecting;
                }
                else if (State == ConnectionState.Connecting)
                {
                    State = ConnectionState.Connected;
                }
                //now wait for messages

                ReadMessages();
            }
            catch (Exception ex)
            {
                // A failure here closes both ends and listens again; after StopCompareServer,
                // StartListening returns early.
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, ex.Message);
                StopListening();
                StartListening();
            }
        }

        /// <summary>
        /// Scans the pipe namespace for names starting with the SDV_ prefix and skips any that
        /// contain this process's own pipe name. It strips the ten-character prefix the StartsWith
        /// test matched before returning each name.
        /// </summary>
        public List<String> GetOtherViewerPipeNames()
        {
            string[] allPipes = Directory.GetFiles("\\\\.\\pipe\\\\");
            List<String> pipes = new List<string>();
            foreach (string pipename in allPipes)
            {
                if (pipename.StartsWith("\\\\.\\pipe\\\\SDV_") && !pipename.Contains(this._PipeName))
                    pipes.Add(pipename.Remove(0, 10));
            }
            return pipes;
        }

        /// <summary>
        /// If this side was Listening, it is the initiator: it sends Connect with its own pipe name
        /// so the peer can dial back, then sends the current view selection. Otherwise it is
        /// answering a Connect read in ReadMessages and only notifies the local viewer. A connect
        /// that fails within 30000 ms (30 s) is disposed and reported in a message box, and the
        /// state stays as it was.
        /// </summary>
        public void EstablishConnection(String PipeName)
        {
            if (_Client != null)
            {
                throw new InvalidOperationException("Comparison pipe in already connect state");
            }

            _Client = new NamedPipeClientStream(@".", PipeName, PipeDirection.Out);
           
            try
            {
				_Client.Connect(30000);
            }
            catch (Exception)
            {
                _Client.Dispose();
                _Client = null;
                LtMessageBox.Show(new LtString("ConnectingErrorSymDiagViewer_LT"), "CompareDatabase_LT", System.Windows.Forms.MessageBoxButtons.OK);
                return; 
            }

            DebugLog.Current.Write(DebugLog.EntryType.Error, "Connected to server");

            if (State == ConnectionState.Listening)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Sending connect cmd");
                State = ConnectionState.Connecting;
                // The Connect goes through SendCmd's branch for states other than Connected.
                // Connected is set only afterwards, so the view commands that follow take the
                // Connected branch, which Connect alone does not need.
                SendCmd(new CompareCmd(CompareCmdAction.Connect, _PipeName));
                State = ConnectionState.Connected;

                //send current view selection
                SelectCurrentViewInOtherInstance();
            }
            else
            {
                ComparisonPipe.Current.SendCmdToUI(new CompareCmd(CompareCmdAction.Connect, ""), true);
                State = ConnectionState.Connected;
            }
            
        }

        /// <summary>
        /// Tells the peer to leave its read loop when a link is up, then resets this side to
        /// Listening. The Disconnect must go out first, because StopListening closes the client it
        /// is written to.
        /// </summary>
        public void ReleaseConnection()
        {
            if (State == ConnectionState.Connected)
            {
                SendCmd(new CompareCmd(CompareCmdAction.Disconnect, null));
            }
            StopListening();
            StartListening();
        }

        /// <summary>
        /// Queues the command on the UI thread through InvokeUiThread, using the viewer handler or
        /// the ordinary one according to IsViewerCmd. The command is dropped when that handler is
        /// not set.
        /// </summary>
        public void SendCmdToUI(CompareCmd cmd, bool IsViewerCmd = false)
        {
            if (IsViewerCmd)
            {
                if (ProcessCompareCmdInViewer != null)
                {
                    UiProperties.Current.InvokeUiThread(delegate ()
                    {
                        ProcessCompareCmdInViewer(cmd);
                    }, false);
                }
            }
            else
            {
                if (ProcessCompareCmd != null)
                {
                    UiProperties.Current.InvokeUiThread(delegate ()
                    {
                        ProcessCompareCmd(cmd);
                    }, false);
                }
            }
        }
               
        
        /// <summary>
        /// Enumerates every entry under \\.\pipe\ with FindFirstFile and FindNextFile and returns
        /// full paths such as \\.\pipe\SDV_0_data.sdbz. An empty array results when the first find
        /// does not succeed, and GetNewPipeName filters the result.
        /// </summary>
        string[] ListPipes(string prefix)
        {
            
            var pipes = new List<string>();

            FileSystem.WIN32_FIND_DATA findData;
            IntPtr findHandle;
            if (FileSystem.TryFindFirstFile(@"\\.\pipe\*", out findData, out findHandle) == WinError.SUCCESS)
            {
                do
                {
                    pipes.Add(@"\\.\pipe\" + findData.cFileName);
                } while (FileSystem.FindNextFile(findHandle, out findData));
                FileSystem.FindClose(findHandle);
            }
            return pipes.ToArray();
        }
        
        /// <summary>
        /// Picks the next instance number for a data file: each listed pipe that starts with
        /// \\.\pipe\SDV_ and contains the file name contributes its number, and the result is one
        /// past the highest. Example for data.sdbz with SDV_0_data.sdbz and SDV_2_data.sdbz
        /// present: tmp becomes 0_data.sdbz and then 2_data.sdbz, the text before the first
        /// underscore parses to 0 and 2, and SDV_3_data.sdbz is returned. With no match the result
        /// is SDV_0_data.sdbz.
        /// </summary>
        private String GetNewPipeName(String SDBZFilename)
        {
            String[] CurrentList = ListPipes("SDV_");
            int NextPipname = 0;
            foreach (String pipename in CurrentList)
            {
                // A name whose number part does not parse is skipped rather than failing the whole
                // scan.
                try
                {
                    if (pipename.StartsWith("\\\\.\\pipe\\SDV_") && pipename.Contains(SDBZFilename))
                    {
                        int ind = pipename.IndexOf("SDV_") + 4;
                        String tmp = pipename.Remove(0, ind);
                        if (!String.IsNullOrEmpty(tmp))
                            ind = tmp.IndexOf("_");
                        int val = int.Parse(tmp.Remove(ind));
                        if (val >= NextPipname)
                            NextPipname = val + 1;
                    }
                }
                catch
                { 
                }
            }
            return "SDV_" + NextPipname.ToString() + "_" + SDBZFilename;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Reads and dispatches commands until the peer disconnects, a Disconnect arrives or the
        /// server shuts down. Before each read it waits up to 2*60*1000 ms (two minutes) for the
        /// completion event; on a timeout nothing is read and the loop rechecks the connection.
        /// Each command read marks CmdInProgress, which resets the event, so the next read is held
        /// until that count is released.
        /// </summary>
        void ReadMessages()
        {
            Boolean bExit = false;
            _CmdCompleteEvent.Set();
            while (_Server.IsConnected && !_bShutdown)
            {
                try
                {
                    if (_CmdCompleteEvent.WaitOne(2*60*1000))
                    {
                        CompareCmd receivedCmd = ReceiveCmd();
                        CmdInProgress = true;
                        switch (receivedCmd.action)
                        {
                            // The peer's Connect carries its pipe name. The state is set to
                            // Connecting first so that EstablishConnection takes its answering
                            // path when it dials back.
                            case CompareCmdAction.Connect:
                                State = ConnectionState.Connecting;
                                this.EstablishConnection(receivedCmd.data as string);
                                break;
                            case CompareCmdAction.Disconnect:
                                // Leaves the loop; the check after it then restarts listening if
                                // the state is still Connected or Connecting.
                                bExit = true; 
                                break;
                            default:
                                SendCmdToUI(receivedCmd, false);
                                break;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failed read, a binder rejection or a handler error is logged, and the loop
                    // goes on while the pipe stays connected.
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, "Processing messages exception " + _Server.IsConnected.ToString() + "  " + this._bShutdown.ToString());
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, ex.Message);
                }
                if (bExit)
                    break;
            }
            // A link that ended without shutdown is torn down and listening restarts, so this
            // viewer can be dialed again.
            if (!this._bShutdown && (State == ConnectionState.Connected || State == ConnectionState.Connecting))
            {
                StopListening();
                StartListening();
            }
        }

        /// <summary>
        /// While Connected, a command is written only when no received command is in progress;
        /// otherwise it is dropped. Before Connected only Connect goes out, and anything else is
        /// ignored. A disconnected client or a write error is logged and both ends are reset to
        /// listening.
        /// </summary>
        public void SendCmd(CompareCmd cmd)
        {
            try
            {
                if (Current.State == ConnectionState.Connected)
                {

                    if (Current.CmdInProgress == false)
                    {
                        if (_Client.IsConnected)
                        {
                            _Formatter.Serialize(_Client, cmd);
                        }
                        else
                        {
                            throw new InvalidOperationException("Server not connected");
                        }
                    }
                }
                else if (cmd.action == CompareCmdAction.Connect)
                {
                    if (_Client.IsConnected)
                    {
                        _Formatter.Serialize(_Client, cmd);
                    }
                    else
                    {
                        throw new InvalidOperationException("Server not connected");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Warning, ex.Message);
                StopListening();
                StartListening();
            }
        }

        /// <summary>
        /// Deserializes one object from the server pipe. A null result or any object other than a
        /// CompareCmd is rejected with InvalidOperationException for ReadMessages to log.
        /// </summary>
        private CompareCmd ReceiveCmd()
        {
            Object obj = _Formatter.Deserialize(_Server);
            if(obj == null || !(obj is CompareCmd))
            {
                throw new InvalidOperationException("Unexpected type received");
            }
            else
                return (CompareCmd)obj;
        }

        /// <summary>
        /// Takes the ViewTreeItem behind the active tab's name binding and sends expand commands
        /// for its ancestors. It then expands the item itself if it is expanded here, and selects
        /// it last, so the peer opens the path before selecting.
        /// </summary>
        private void SelectCurrentViewInOtherInstance()
        {
            //Send all parent views
            if (DataViewerTab.Instance.DocumentContainer.ActiveTab != null)
            {
                Binding bindtext = BindingOperations.GetBinding(DataViewerTab.Instance.DocumentContainer.ActiveTab, DockingTabItem.TabNameProperty);
                if (bindtext != null && bindtext.Source != null)
                {
                    ViewTreeItem selectedViewTreeItem = (ViewTreeItem)bindtext.Source;

                    String LTIDPath = selectedViewTreeItem.TabLTIDPath;

                    ExpandAllParentViews(LTIDPath);

                    if (selectedViewTreeItem.IsExpanded == true)
                    {
                        SendCmd(new CompareCmd(CompareCmdAction.ExpandView, LTIDPath));
                    }

                    SendCmd(new CompareCmd(CompareCmdAction.Selectview, LTIDPath));
                }
            }
        }

        /// <summary>
        /// Recursing before sending means the outermost parent's ExpandView goes out first and the
        /// direct parent's last; the recursion stops when BisectAtLast yields no view part.
        /// </summary>
        private void ExpandAllParentViews(string viewPath)
        {
            string view;
            var parent = viewPath.BisectAtLast('\\', out view);
            if (view != null)
            {
                ExpandAllParentViews(parent);
                SendCmd(new CompareCmd(CompareCmdAction.ExpandView, parent));
            }
        }
        #endregion
    }
}
