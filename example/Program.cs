// Plays the Unity engine's part: builds the scene's objects, sends Start and Update, and clicks the
// consent popup with the answer typed. Arguments: lookup address, lookup key, and optionally
// "privacy" for the game's privacy-settings button.
using System;
using UnityEngine;

var popup = new GameObject();
var confirmation = (GDPRConsentConfirmation)popup.AddComponent(typeof(GDPRConsentConfirmation));
popup.SetActive(false);
var managerObject = new GameObject();
var manager = (GDPRManager)managerObject.AddComponent(typeof(GDPRManager));
manager.gdprPopup = popup;
manager.baseApi = args[0];
manager.ipstackApiKey = args[1];

managerObject.SendMessage("Start");
if (args.Length > 2 && args[2] == "privacy" && manager.CanShowConsentDialogue())
{
    manager.ShowConsetPanel();
}

for (int frame = 0; frame < 3; frame++)
{
    managerObject.SendMessage("Update");
    if (popup.activeSelf)
    {
        Console.Write("Allow personalised ads and analytics? (y/n) ");
        confirmation.OnConsentButtonClick(Console.ReadLine() == "y");
    }
}
Debug.Log("Time.timeScale = " + Time.timeScale);
