/*
 * Asks the server to validate a store purchase and reports the result through a callback. Validate
 * runs the same checks as the other web operations: the SDK must be initialized, online and
 * authenticated, a socket connection is optional, and the session must be non-null. The
 * transaction id, product id, price paid and a store name are serialized into a TransactionModel
 * and sent with the action "Transaction_Validate" and the session credentials. The callback
 * receives false on a failed check or failed request and true on success, without the response
 * content being examined. Each call sends a new request, with no duplicate check on transactionId.
 */
using UnityEngine.Purchasing;
using System;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Models.Client;
using UnityEngine;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia
{
    /// <summary>
    /// Handles validating external store transactions.
    /// </summary>
    public static class Transactions
    {
        /// <summary>
        /// Sends a transaction to the server to be validated. 
        /// </summary>
        /// <param name="transactionId">The Id of the transaction provided by the store.</param>
        /// <param name="productId">The Id of the product provided by the store.</param>
        /// <param name="purchasePrice">The price paid for the product.</param>
        /// <param name="responseHandler">The response handler.</param>
        public static void Validate(string transactionId, string productId, decimal purchasePrice, Action<bool> responseHandler)
        {
            var result = Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional);
            if (result != Manager.ResponseTypes.SUCCESS)
            {
                Debug.LogErrorFormat("Unable to validate transaction. Result [{0}]", result.ToString());

                // A null handler is allowed, in which case a failed check shows only in the log.
                if (responseHandler != null)
                    responseHandler(false);

                return;
            }

            var session = Manager.GetSession();
            if(session == null)
            {
                Debug.LogErrorFormat("Unable to validate transaction. Session is invalid.");
                if (responseHandler != null)
                    responseHandler(false);

                return;
            }

            var store = "Unknown";

            // As the code stands, StoreId is sent as "Google" on every call.
            store = "Google";

            CoreManager.SendWebOp(new OpModel()
            {
                Action = "Transaction_Validate"
                ,
                UserId = session.Id
                ,
                Token = session.SessionToken
                ,
                ApplicationId = CoreManager.Settings.ApplicationId
                ,
                OrganizationId = CoreManager.Settings.OrganizationId
                ,
                Data = CoreManager.Serialize(new TransactionModel()
                {
                    ProductId = productId
                    ,
                    PurchasePrice = purchasePrice
                    ,
                    StoreId = store
                    ,
                    TransactionId = transactionId
                })
            },
            (success, response) => 
            {
                // Success here means only that the web operation succeeded; the response text is
                // not parsed for a validation verdict.
                if (responseHandler != null)
                {
                    if (!success)
                    {
                        responseHandler(false);
                        return;
                    }

                    responseHandler(true);
                }
            });
        }
    }
}
