/*
 * Empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Game.Scripts.Main
{
    public class VersionMsgTips : MonoBehaviour
    {
    }
}
