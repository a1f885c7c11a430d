/*
 * Decides which start-up message, such as a prompt to rate the app, to show by counting launches
 * in a LiteDB collection that holds one record per message id. Each call to
 * CheckAndUpdateStartUpMessage counts as one launch. It bumps the count of each active message,
 * deletes records for messages no longer defined, and returns the first message whose count has
 * reached its threshold. The user's answer then moves that threshold: remind-later pushes it back,
 * while ignore and validate set it to -1 so the message never returns.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using RalreRel.Helpers;
using RalreRel.Services;
using RalreRel.Services.Internal;
using RalreRel.WebRequest;
using Xamarin.Forms;
using System.Collections.Generic;
using LiteDB;
using RalreRel.Models;

[assembly: Xamarin.Forms.Dependency(typeof(RalreRel.Services.StartUpMessageManager))]
namespace RalreRel.Services
{
    public class StartUpMessageManager
    {
        private class StoredStartUpMessageInfo
        {
            public int _id { get; set;}
            /// <summary>
            /// Launches counted since the record was created, starting at 1.
            /// </summary>
            public int NbStartUp { get; set; }
            /// <summary>
            /// Count at which the message shows, with -1 marking a message that was ignored or
            /// acted on.
            /// </summary>
            public int NextStartUpStep { get; set; }
        }

        private const string StartUpMessageCollectionName = "StartUpMessage";

        private readonly OneStartUpMessage[] PossibleMessages = new OneStartUpMessage[]
        {
            new OneStartUpMessage
            {
                MessageId = 1, 
                MessageToken = "MessageRateApp", 
                NbStartUpStepToWaitBeforeShowMessage = 3, 
                OnValidateAction = () => {
                    var tmpPlateformInterface = DependencyService.Get<IDeviceAppStoreManager>();
                    tmpPlateformInterface.OpenCurrentAppOnAppStore();
                }
            }
        };

        public async Task<OneStartUpMessage> CheckAndUpdateStartUpMessage()
        {
            var tmpReturn = await Task.Run(()=>
            {
                LocalDatabaseStorageManager tmpDataBase = DependencyService.Get<LocalDatabaseStorageManager>();
                bool tmpNeedIndex = (tmpDataBase.CollectionExists(StartUpMessageCollectionName) == false);
                var tmpCollection = tmpDataBase.GetCollection<StoredStartUpMessageInfo>(StartUpMessageCollectionName);
                if (tmpNeedIndex)
                {
                    tmpCollection.EnsureIndex(x => x._id, false);
                }

                // Starts with every stored record. Records matched below are taken out, so only
                // those for removed messages are left to delete.
                Dictionary<int, StoredStartUpMessageInfo> tmpMessagesToDelete = new Dictionary<int, StoredStartUpMessageInfo>();
                var tmpMessagesAlreadyStored = tmpCollection.FindAll();
                foreach(StoredStartUpMessageInfo oneMessage in tmpMessagesAlreadyStored)
                {
                    tmpMessagesToDelete.Add(oneMessage._id, oneMessage);
                }

                List<StoredStartUpMessageInfo> tmpMessagesToUpdate = new List<StoredStartUpMessageInfo>();
                OneStartUpMessage tmpMessageToShow = null;

                foreach(var oneMessage in PossibleMessages)
                {
                    bool tmpMessageAlreadyExisting = tmpMessagesToDelete.Remove(oneMessage.MessageId, out StoredStartUpMessageInfo tmpMessageStoredValue);

                    if (tmpMessageAlreadyExisting == false)
                    {
                        tmpMessageStoredValue = new StoredStartUpMessageInfo { _id = oneMessage.MessageId, NbStartUp = 1, NextStartUpStep = oneMessage.NbStartUpStepToWaitBeforeShowMessage };
                    }
                    else if (tmpMessageStoredValue != null && tmpMessageStoredValue.NextStartUpStep > 0 )
                    {
                        tmpMessageStoredValue.NbStartUp++;
                    }
                    else
                    {
                        tmpMessageStoredValue = null;
                    }

                    // Only the first due message in array order is returned, though later ones are
                    // still counted.
                    if(tmpMessageToShow == null && tmpMessageStoredValue!=null && tmpMessageStoredValue.NextStartUpStep > 0 && tmpMessageStoredValue.NbStartUp >= tmpMessageStoredValue.NextStartUpStep)
                    {
                        tmpMessageToShow = oneMessage;
                    }
                    if(tmpMessageStoredValue!=null)
                    {
                        tmpMessagesToUpdate.Add(tmpMessageStoredValue);
                    }
                }

                var tmpIdsToDelete = tmpMessagesToDelete.Keys.ToList();
                tmpCollection.DeleteMany(x => tmpIdsToDelete.Contains(x._id));
                if (tmpMessagesToUpdate.Count > 0)
                {
                    tmpCollection.Upsert(tmpMessagesToUpdate);
                }

                return tmpMessageToShow;
            });

            return tmpReturn;
        }

        public async Task RequestValidateForMessage(OneStartUpMessage parMessage)
        {
            await Task.Run(() => {
                // The action runs on a thread-pool thread, and the message is then marked ignored
                // so it is not shown again.
                parMessage.OnValidateAction();
            });
            await RequestIgnoreForMessage(parMessage);
        }

        public async Task RequestRemindMeLaterForMessage(OneStartUpMessage parMessage)
        {
            await Task.Run(()=>
            {
                LocalDatabaseStorageManager tmpDataBase = DependencyService.Get<LocalDatabaseStorageManager>();
                var tmpCollection = tmpDataBase.GetCollection<StoredStartUpMessageInfo>(StartUpMessageCollectionName);
                StoredStartUpMessageInfo tmpCurrentMessage = tmpCollection.FindOne(x => x._id == parMessage.MessageId);
                if (tmpCurrentMessage == null)
                {
                    // Without a stored record, the threshold is set one wait beyond the first
                    // launch.
                    tmpCurrentMessage = new StoredStartUpMessageInfo { _id = parMessage.MessageId, NbStartUp = 1, NextStartUpStep = 1 + parMessage.NbStartUpStepToWaitBeforeShowMessage };
                }
                else
                {
                    // The wait is added to the old threshold, not to the current count. A message
                    // shown at count 3 with threshold 3 gets threshold 6 and shows again three
                    // launches later.
                    tmpCurrentMessage.NextStartUpStep += parMessage.NbStartUpStepToWaitBeforeShowMessage;
                }

                tmpCollection.Upsert(tmpCurrentMessage);
            });
        }

        public async Task RequestIgnoreForMessage(OneStartUpMessage parMessage)
        {
            await Task.Run(()=>
            {
                LocalDatabaseStorageManager tmpDataBase = DependencyService.Get<LocalDatabaseStorageManager>();
                var tmpCollection = tmpDataBase.GetCollection<StoredStartUpMessageInfo>(StartUpMessageCollectionName);
                StoredStartUpMessageInfo tmpCurrentMessage = tmpCollection.FindOne(x => x._id == parMessage.MessageId);
                if (tmpCurrentMessage == null)
                {
                    tmpCurrentMessage = new StoredStartUpMessageInfo { _id = parMessage.MessageId, NbStartUp = 1, NextStartUpStep = -1 };
                }
                else
                {
                    tmpCurrentMessage.NextStartUpStep = -1;
                }

                tmpCollection.Upsert(tmpCurrentMessage);
            });
            
        }
    }
}
