using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Speech bubble of a player panel. Display shows the lines one after another, each for two
/// seconds plus 0.05 seconds a character; a timed sequence hides the bubble after its last line.
/// </summary>
public class ChatBox : MonoBehaviour
{
    public GameObject bubble;
    public TMP_Text textLbl;

    public event Action<string> onLineShown;

    public bool isBusy { get; private set; }

    private Coroutine displayCo;

    public static float GetLineTime(string line)
    {
        return 2f + 0.05f * line.Length;
    }

    /// <summary>
    /// Replaces whatever is being shown and returns the time the whole sequence takes.
    /// </summary>
    public float Display(List<string> lines, bool isTimed = true)
    {
        Reset();

        float totalTime = 0;
        foreach (string line in lines)
        {
            totalTime += GetLineTime(line);
        }
        if (lines.Count == 0)
        {
            return 0;
        }

        if (gameObject.activeInHierarchy)
        {
            isBusy = true;
            displayCo = StartCoroutine(DisplayCo(new List<string>(lines), isTimed));
        }
        else
        {
            ShowLine(lines[lines.Count - 1]);
        }
        return totalTime;
    }

    public void Reset()
    {
        if (displayCo != null)
        {
            StopCoroutine(displayCo);
            displayCo = null;
        }
        isBusy = false;
        textLbl.text = string.Empty;
        bubble.SetActive(false);
    }

    private void OnDisable()
    {
        isBusy = false;
        displayCo = null;
    }

    private void ShowLine(string line)
    {
        bubble.SetActive(true);
        textLbl.text = line;
        if (onLineShown != null)
        {
            onLineShown(line);
        }
    }

    private IEnumerator DisplayCo(List<string> lines, bool isTimed)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            ShowLine(lines[i]);
            if (i == lines.Count - 1 && !isTimed)
            {
                break;
            }
            yield return new WaitForSeconds(GetLineTime(lines[i]));
        }

        if (isTimed)
        {
            textLbl.text = string.Empty;
            bubble.SetActive(false);
        }
        isBusy = false;
        displayCo = null;
    }
}
