/*
 * One translation entry; the field names must match the JSON keys JsonUtility reads.
 */
using System;

[Serializable]
public class LocalizationItem {
    public string key;
    public string value;
}
