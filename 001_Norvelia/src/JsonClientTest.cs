/*
 * Exercises a JSON TCP client carrying OpModel messages: it connects on start, logs each message
 * received, pumps the client every frame and disconnects on destroy.
 */
using UnityEngine;
using Norvelia.Core.Client;
using Norvelia.Core.Client.TCP;
using Norvelia.Core.Shared.Models.Client;
using Norvelia.Core.Client.Modules;

public class JsonClientTest : MonoBehaviour
{
    private JsonTCPClient<OpModel> client;

    void Start()
    {
        client = new JsonTCPClient<OpModel>();
        client.Connect("localhost", 11500);
        client.OnDebugMessage += Debug.Log;
        client.OnError += Debug.LogException;
        client.OnMessageRecieved += Client_OnMessageRecieved;
    }

    void Client_OnMessageRecieved(OpModel obj)
    {
        Debug.Log(Manager.Serialize(obj));
    }

    // Update is called once per frame
    void Update()
    {
        client.Update();

        // Sends an OpModel with fixed field values every 30th frame, e.g. twice a second at 60
        // frames per second.
        if (Time.frameCount % 30 == 0)
        {
            client.SendMessage(new OpModel() { Action = "123213", ApplicationId = "qweqwedf", Data = "qweqwe", OrganizationId = "asdasdasd", Token = "token", UserId = "userId" });
        }
    }

    void OnDestroy()
    {
        client.Disconnect();
    }
}
