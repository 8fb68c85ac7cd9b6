/*
 * Generic message popup. ShowPopUp fills the title and text, shows either one button or a yes/no
 * pair, scales and places the panel, then opens it. The caller's callback is kept in Answer and
 * receives true or false from the yes/no clicks, or false when a one-button popup closes.
 * OnDisable clears it so a later popup cannot fire an old callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;
using UnityEngine.Networking;

using JsonKey = System.String;
using JsonPath = System.String;

public class PopUpMisc : PopUpBase
{
    public Transform container;
    public Action<bool> Answer;
    public Text txtTitle;
    public Text txtDesc;
    public GameObject singleButtonObj;

    /// <summary>
    /// Local Y of the description: 205 with no title, so the text moves up into the title's space,
    /// and 100 when a title sits above it.
    /// </summary>
    float descMaxY = 205;
    float descMinY = 100;

    public override void Close()
    {
        base.Close();
        if (GUIManager.instance != null && GUIManager.instance.formStack.Count > 0 && GUIManager.instance.formStack[GUIManager.instance.formStack.Count - 1].zoomRect != null)
        {
            GUIManager.instance.ZoomTo(GUIManager.instance.formStack[GUIManager.instance.formStack.Count - 1].zoomRect, 0.2f);
        }
        // Only the single-button layout reports false on close; the yes/no layout reports through
        // OnClickYes and OnClickNo instead.
        if (Answer != null && singleButtonObj.activeSelf)
        {
            Answer(false);
        }
    }

    public override void Open()
    {
        base.Open();
    }

    public override void OnClickYes()
    {
        base.OnClickYes();
        if (Answer != null)
        {
            Answer(true);
        }
    }

    public override void OnClickNo()
    {
        base.OnClickNo();
        if (Answer != null)
        {
            Answer(false);
        }
    }

    void OnDisable()
    {
        Answer = null;
    }

    public void ShowPopUp(string title, string desc, Action<bool> callback, bool centerized = false, float zoom = 1f, Vector2 pos = default(Vector2), bool forceOneButton = false)
    {
        if (!string.IsNullOrEmpty(title))
        {
            txtTitle.text = "<color=#00DDFF>" + title + "</color>";
            txtDesc.transform.localPosition = new Vector3(txtDesc.transform.localPosition.x, descMinY, txtDesc.transform.localPosition.z);
        }
        else
        {
            txtTitle.text = string.Empty;
            txtDesc.transform.localPosition = new Vector3(txtDesc.transform.localPosition.x, descMaxY, txtDesc.transform.localPosition.z);
        }
        txtDesc.text = desc;

        Answer = callback;

        // A null callback has nothing to ask, so it gets the single button. forceOneButton does
        // the same but still keeps the callback, which then gets false on close.
        if (callback == null || forceOneButton)
        {
            singleButtonObj.SetActive(true);
            btnYes.gameObject.SetActive(false);
            btnNo.gameObject.SetActive(false);
        }
        else
        {
            singleButtonObj.SetActive(false);
            btnYes.gameObject.SetActive(true);
            btnNo.gameObject.SetActive(true);
        }

        txtDesc.alignment = centerized ? TextAnchor.UpperCenter : TextAnchor.UpperLeft;

        transform.localScale = Vector3.one * zoom;
        // A zero Vector2 means "no position", so a request for world (0,0) also ends up at the
        // container's local origin.
        if (pos != default(Vector2))
        {
            container.position = new Vector3(pos.x, pos.y, transform.position.z);
        }
        else
        {
            container.localPosition = Vector3.zero;
        }

        Open();
    }
}
