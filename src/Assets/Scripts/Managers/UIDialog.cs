/*
 * Base dialog component with done and cancel callbacks; destroying it unregisters it from
 * UIManager.
 */
using System;
using UnityEngine;

public class UIDialog : MonoBehaviour
{
    public Action OnDone;
    public Action OnCancel;
    public bool dialogEnabled = true;

    void OnDestroy()
    {
        UIManager.DestroyDialog(this);
    }
}
