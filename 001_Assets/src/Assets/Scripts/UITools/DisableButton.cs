/*
 * Turns off the referenced Button component, leaving its GameObject shown but not clickable.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableButton : MonoBehaviour
{
    [SerializeField]
    private Button button;

    public void ButtonDisable()
    {
        button.enabled = false;
    }
}
