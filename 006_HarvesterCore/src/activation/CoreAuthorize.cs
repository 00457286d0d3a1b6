using System;
using System.ComponentModel;
using LicenceServer;

namespace HarvesterCore.activation
{
    /// <summary>
    /// The licence check. Activate asks the licence server; the answer is the program's state,
    /// shared by every configuration and core. CoreInstance hooks StateChanged to raise its
    /// OnAuthStateChanged (and unhooks it when disposed).
    /// </summary>
    public class CoreAuthorize
    {
        /// <summary>
        /// The descriptions are resource keys.
        /// </summary>
        public enum AuthState
        {
            [Description("AuthStateUnknown")]
            Unknown,
            [Description("AuthStateOk")]
            Ok,
            [Description("AuthStateFailed")]
            Failed
        }

        /// <summary>
        /// Raised after each Activate, with the CoreAuthorize as sender and the new AuthState.
        /// </summary>
        public static event EventHandler<Object> StateChanged;

        /// <summary>
        /// Unknown until the first Activate.
        /// </summary>
        public static AuthState State { get; private set; }

        public static Boolean IsActivated
        {
            get { return State == AuthState.Ok; }
        }

        /// <summary>
        /// Asks the licence server for this program on this machine: Ok when it grants a licence,
        /// Failed otherwise.
        /// </summary>
        public void Activate()
        {
            State = LicenceClient.Authorize("Harvester", Environment.MachineName) ? AuthState.Ok : AuthState.Failed;
            StateChanged?.Invoke(this, State);
        }
    }
}
