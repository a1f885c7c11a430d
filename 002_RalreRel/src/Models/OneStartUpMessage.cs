using RalreRel.Services;
using System;

namespace RalreRel.Models {
    public class OneStartUpMessage {
        // Action to be applied once the dialog is validated
        public Action OnValidateAction;

        // number of "foreground executions" to wait before showing the message
        public int NbStartUpStepToWaitBeforeShowMessage;

        // to keep trace of the message already seen by the user
        public int MessageId;

        /// <summary>
        /// Has no default, so it is null unless assigned.
        /// </summary>
        public string MessageToken;
    }
}
