// Stand-in for the Cash & Gambling plug-in: it keeps its cash in its own config and draws the
// Skin Search tab's body, with one bet that wins or loses at random.
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BrcGambling
{
    [BepInPlugin("com.chimp.brcgambling", "Cash & Gambling", "1.0.0")]
    public class GamblingPlugin : BaseUnityPlugin
    {
        private readonly Random _random = new Random();
        private ConfigEntry<int> _cash;

        void Awake()
        {
            _cash = Config.Bind("Cash", "Amount", 100, "Cash in hand.");
        }

        public void DrawTab()
        {
            GUILayout.Label("Cash: $" + _cash.Value);
            if (GUILayout.Button("Bet $10")) _cash.Value += _random.Next(2) == 0 ? 10 : -10;
        }
    }
}
