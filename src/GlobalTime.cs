/*
 * Runs a shared match clock and a passive gold income. Before the game starts the clock counts
 * down from 10 seconds; then it counts up and writes s, m:s or h:m:s into the attached Text about
 * once per second. Independently, one gold is added to the main characteristics model every 0.667
 * s. Outside code can push a clock value through SyncTime, which is accepted at most every 5 s and
 * only when it is ahead of the local clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalTime : MonoBehaviour
{

    private Text _timerText;
    public static int CurrentTimeSecs;
    public static int CurrentTimeMins;
    public static int CurrentTimeHours;
    private float _lastCheckedTime;

    private static float _lastSyncTime;
    private float _lastGoldUpper;

    public static bool IsGameStarted;

    private void Start()
    {
        IsGameStarted = false;

        _lastGoldUpper = Time.time;

        CurrentTimeSecs = 10;
        CurrentTimeMins = 0;
        CurrentTimeHours = 0;
        _timerText = GetComponent<Text>();
        // Back-dating by 5 s makes the first Update tick at once.
        _lastCheckedTime = Time.time - 5;
    }

    private void Update()
    {
        if (Picker.MainCharacteristics != null)
        {
            // Adds about 1.5 gold per second, and does so even on objects without a Text.
            if (Time.time >= _lastGoldUpper + 0.667f)
            {
                Picker.MainCharacteristics.Model.StaticGold+= 1;
                _lastGoldUpper = Time.time;
            }
        }

        if (_timerText)
        {
            if (Time.time > _lastCheckedTime + 1.0f)
            {
                _lastCheckedTime = Time.time;

                // Example: 10, 9, … 1, 0, at which point IsGameStarted flips, so the next tick
                // shows 1.
                if (IsGameStarted)
                {
                    CurrentTimeSecs++;
                }
                else
                {
                    CurrentTimeSecs--;
                }

                // Reaching 60 seconds rolls to 0 and carries into minutes, and 60 minutes carry
                // into hours. Example: 1:59 becomes 2:0.
                if (CurrentTimeSecs == 0 && IsGameStarted == false)
                {
                    IsGameStarted = true;
                }
                else if (CurrentTimeSecs == 60)
                {
                    CurrentTimeSecs = 0;
                    CurrentTimeMins++;
                    if (CurrentTimeMins == 60)
                    {
                        CurrentTimeMins = 0;
                        CurrentTimeHours++;
                    }
                }
                // Numbers are not zero-padded, so 2 min 5 s shows as "2:5", and under a minute
                // only seconds are shown.
                if (CurrentTimeHours == 0 && CurrentTimeMins > 0)
                {
                    _timerText.text = string.Format("{0}:{1}", CurrentTimeMins, CurrentTimeSecs);
                }
                else if (CurrentTimeHours > 0)
                {
                    _timerText.text = string.Format("{0}:{1}:{2}", CurrentTimeHours, CurrentTimeMins, CurrentTimeSecs);
                }
                else
                {
                    _timerText.text = string.Format("{0}", CurrentTimeSecs);
                }
            }
        }
    }

    public static void SyncTime(int secs, int mins, int hrs)
    {
        // Calls within 5 s of the last accepted one are ignored entirely, including the start
        // flag.
        if (Time.time > _lastSyncTime + 5.0f)
        {
            if (secs > 10)
            {
                IsGameStarted = true;
            }

            // Only moves the clock forward. Example: a remote 0:1:5 is 65 s, which beats a local
            // 50 s.
            if (secs + mins * 60 + hrs * 3600 > GetTimeInSecs())
            {
                CurrentTimeSecs = secs;
                CurrentTimeMins = mins;
                CurrentTimeHours = hrs;
            }
            _lastSyncTime = Time.time;
        }
    }

    /// <summary>
    /// During the countdown this is the remaining countdown seconds.
    /// </summary>
    public static int GetTimeInSecs()
    {
        return (CurrentTimeSecs) + CurrentTimeMins*60 + CurrentTimeHours*3600;
    }
}
