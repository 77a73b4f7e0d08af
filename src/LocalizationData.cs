/*
 * Serializable wrapper that JsonUtility fills from a JSON object holding an "items" array.
 */
using System;

[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}
