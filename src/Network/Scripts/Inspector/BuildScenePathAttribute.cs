/*
 * Memberless inspector marker placed on string fields that hold a scene path.
 */
using UnityEngine;

namespace Network.Scripts.Inspector
{
    public class BuildScenePathAttribute : PropertyAttribute
    {
    }
}
