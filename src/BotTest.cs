/*
 * Provides an on-screen panel that spawns BotClient objects against a server address in repeating
 * batches. When RUN is pressed, OnGUI parses the count and delay fields and starts Run. Run first
 * checks that the address answers with a non-empty body. It then spawns the given number of bots,
 * waiting the delay between each, and pauses five seconds between batches, without end.
 */
using System.Collections;
using UnityEngine;

public class BotTest : MonoBehaviour {

    int connectionCount;
    string serverIPName;
    string connectionCountString;
    string logString;
    string connectionLogString;

    string delayTimeString;
    float delayTime;

    public GameObject _botClient;

	void Start () {
        delayTime = 1f;
        connectionCountString = "접속자 수";
        serverIPName = "서버주소";
        delayTimeString = "접속 간격";
        // Bots call into DataManager during login, so it is created before any bot can be spawned.
        DataManager.CreateInstance();
    }

    IEnumerator Run()
    {
        WWW probe = new WWW(serverIPName);
        // Polls the probe once per frame; a null or empty body ends Run with the error message,
        // and no bots are spawned.
        while (true)
        {
            if (probe.isDone == true)
            {
                if (probe.text == null || probe.text == string.Empty)
                {
                    connectionLogString = "IP주소 형식이 잘못됐거나 해당서버에 접속이 안되요.";
                    yield break;
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }


        // index keeps counting across batches, so with a count of 3 the first batch is named BOT_0
        // to BOT_2 and the next batch starts at BOT_3.
        int index = 0;
        while(true)
        {
            for (int i = 0 ; i < connectionCount ; ++i)
            {
                var bot = Instantiate(_botClient) as GameObject;
                bot.GetComponent<BotClient>().Work(index, serverIPName);
                index++;
                yield return StartCoroutine(WaitBetweenBots());
            }
            logString = string.Empty;
            connectionLogString = "성공";
            yield return StartCoroutine(WaitBetweenBatches());
        }
    }

    IEnumerator WaitBetweenBots()
    {
        yield return new WaitForSeconds(delayTime);
    }

    IEnumerator WaitBetweenBatches()
    {
        yield return new WaitForSeconds(5);
    }


    void Update () {
	
	}

    void OnGUI()
    {
        connectionCountString = GUI.TextField(new Rect(5, 5, 300, 20), connectionCountString);
        serverIPName = GUI.TextField(new Rect(5, 30, 300, 20), serverIPName);
        delayTimeString = GUI.TextField(new Rect(5, 55, 300, 20), delayTimeString);
        GUI.Label(new Rect(25, 100, 300, 20), "숫자 입력 Log : " + logString);
        GUI.Label(new Rect(25, 130, 500, 20), "Log : " + connectionLogString);

        if(GUI.Button(new Rect(320, 5, 70, 40), "RUN"))
        {
            // If either field fails to parse, the message is shown and Run is not started.
            try
            {
                connectionCount = int.Parse(connectionCountString);
                delayTime = float.Parse(delayTimeString);
                StartCoroutine(Run());
            }
            catch
            {
                logString = "숫자만 넣어요.";
            }           
        }

    }
	
}
