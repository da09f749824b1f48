/*
 * Declares an empty class with no members or behaviour.
 */
using Assets.Scripts.Tutorial.Data;
using Assets.Scripts.Utilities;
using BetterUtil;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public class TutorialPortal
    {
    }
}
