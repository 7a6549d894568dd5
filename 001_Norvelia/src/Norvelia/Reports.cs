/*
 * Submits a user report to the server as a web operation and reports the outcome through an
 * optional callback. Submit first requires, through Manager.Validate, that the SDK is initialized,
 * online and authenticated, with a socket connection optional, and then needs a non-null session
 * whose Id and token go with the request. The report type, text, contact email and current
 * platform are serialized into a ReportModel and sent with the action "Report_Submit". The
 * callback gets false when any check fails or the request is unsuccessful, and true otherwise; the
 * response body is never read.
 */
using System;
using UnityEngine;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Shared.Models.Client;
using CoreManager = Norvelia.Core.Client.Modules.Manager;

namespace Norvelia
{
    /// <summary>
    /// Submit user reports.
    /// </summary>
    public static class Reports
    {
        /// <summary>
        /// Submits a user report. 
        /// </summary>
        /// <param name="type">The type of report submitting.</param>
        /// <param name="content">The report content.</param>
        /// <param name="contactEmail">The user's contact email.</param>
        /// <param name="responseHandler">The response handler.</param>
        public static void Submit(Core.Shared.Models.ReportType type, string content, string contactEmail = "", Action<bool> responseHandler = null)
        {
            // The socket connection is Optional here because the report travels through SendWebOp
            // rather than SendSocketOp.
            var result = Manager.Validate(Manager.ValidationOptions.Required, Manager.ValidationOptions.Required, Manager.ValidationOptions.Optional);
            if (result != Manager.ResponseTypes.SUCCESS)
            {
                Debug.LogErrorFormat("Unable to submit report. Result [{0}]", result.ToString());

                if (responseHandler != null)
                    responseHandler(false);

                return;
            }

            // This guards the reads of session.Id and session.SessionToken below, which would
            // throw on a null session.
            var session = Manager.GetSession();
            if(session == null)
            {
                Debug.LogErrorFormat("Unable to submit report. Session is invalid.");
                if (responseHandler != null)
                    responseHandler(false);

                return;
            }

            CoreManager.SendWebOp(new OpModel()
            {
                Action = "Report_Submit"
                ,
                UserId = session.Id
                ,
                Token = session.SessionToken
                ,
                ApplicationId = CoreManager.Settings.ApplicationId
                ,
                OrganizationId = CoreManager.Settings.OrganizationId
                ,
                Data = CoreManager.Serialize(new ReportModel()
                {
                    Type = (int)type
                    ,
                    UserContent = content
                    ,
                    UserEmail = contactEmail
                    ,
                    UserPlatform = (int)CoreManager.GetPlatform()
                })
            },
            (success, response) => 
            {
                // Without a handler the outcome is dropped after sending; only the success flag
                // decides the result.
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
