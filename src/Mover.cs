/*
 * Runs a timed benchmark across quality levels 0 to 4 and uploads the frame rates. Update counts
 * whole seconds and switches the quality level every five seconds. At each switch it appends the
 * finished stage's fps.FPS to FPSs. At 25 seconds it stops, averages MSs and starts SendFpsResults
 * once, which reports the outcome in testingName.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Mover : MonoBehaviour
{
    public UnityEngine.AI.NavMeshAgent mainAgent;
    public Transform player;
    public Transform transformDest;

    public FPSDisplay fps;

    public Text textObject;
    public Text testingName;

    public float ter;
    public string FPSs = string.Empty;

    public float MSs;
    /// <summary>
    /// Incremented about once per second by Update; each stage is keyed to its exact value.
    /// </summary>
    private int elapsedSecs;
    private bool stop;
    private IEnumerator sendRoutine;
    void Start()
    {
        ter = Time.time;
    }

    void Update()
    {
        if (!stop)
        {
            // elapsedSecs counts seconds, not frames.
            if (Time.time > ter + 1)
            {
                ter = Time.time;

                elapsedSecs++;
                // Adds one fps.MS sample per second; the sum is later divided by elapsedSecs, so
                // 25 samples are averaged.
                MSs += fps.MS;
            }

            if (elapsedSecs == 1)
            {
                if (QualitySettings.GetQualityLevel() != 0)
                QualitySettings.SetQualityLevel(0, true);
            }

            if (elapsedSecs == 5)
            {
                // The level check limits this to the first frame of the stage, since elapsedSecs
                // stays at 5 for a whole second.
                if(QualitySettings.GetQualityLevel() != 1)
                {
                    FPSs += fps.FPS + ";";
                    testingName.text = "Второй тест. Подождите..";
                    QualitySettings.SetQualityLevel(1, true);
                }
            }

            if (elapsedSecs == 10)
            {
                if(QualitySettings.GetQualityLevel() != 2)
                {
                        FPSs += fps.FPS + ";";
                        testingName.text = "Третий тест. Подождите..";
                    QualitySettings.SetQualityLevel(2, true); 
                }
            }

            if (elapsedSecs == 15)
            {
                if(QualitySettings.GetQualityLevel() != 3)
                {
                        FPSs += fps.FPS + ";";
                        testingName.text = "Четвертый тест. Подождите..";
                    QualitySettings.SetQualityLevel(3, true); 
                }
            }

            if (elapsedSecs == 20)
            {
                if (QualitySettings.GetQualityLevel() != 4)
                {
                        FPSs += fps.FPS + ";";
                        testingName.text = "Пятый тест. Подождите..";
                    QualitySettings.SetQualityLevel(4, true); 
                }
            }

            // The last sample gets no trailing separator, giving five values such as
            // 60;55;48;40;30.
            if (elapsedSecs == 25 && !stop)
            {
                    FPSs += fps.FPS;
                    Debug.Log(FPSs);
                    stop = true;
            }

            // Runs in the same frame that stop is set; later frames skip the whole block, so the
            // average and the upload happen once.
            if(stop) {
                MSs = MSs / elapsedSecs;
                sendRoutine = SendFpsResults();
                StartCoroutine(sendRoutine);
            }
        }
    }

    //Coroutine SendFpsResults Starts
    public IEnumerator SendFpsResults()
    {
        string setFps_URL = "http://fps-stats.example/set_fps.php?login=" + System.Uri.EscapeDataString(PlayerPrefs.GetString("LOGIN", "NULL")) + "&fps=" + FPSs;
        WWW fpsReader = new WWW(setFps_URL);
        // Waits here until the request completes.
        yield return fpsReader;

		if (fpsReader.error != null) {
			testingName.text = "ERR.";
		} else {

			testingName.text = "ВЫПОЛНЕНО";
			// On success, the game is left at quality level 2.
			QualitySettings.SetQualityLevel(2, true);
		}
    }
}
