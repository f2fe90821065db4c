/*
 * Field-only marker attribute with a runtimeOnly flag; NetworkBase puts it on its channel id
 * fields.
 */
using UnityEngine;

namespace Common
{
    [System.AttributeUsageAttribute(System.AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : PropertyAttribute
    {
        public ReadOnlyAttribute()
        {
        }

        public bool runtimeOnly { get; set; }
    }
}
