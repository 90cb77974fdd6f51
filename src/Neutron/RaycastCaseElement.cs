/*
 * Holds a string in Data and compares it against other strings position by position, where an 'x'
 * in either string matches any character; object equality builds on that comparison.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Neutron
{
    internal class RaycastCaseElement
    {
        private bool Equals(RaycastCaseElement other)
        {
            return this == other.Data;
        }
        protected bool Equals(string other)
        {
            return this == other;
        }
        public override bool Equals(object obj) //compares the element
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only objects of exactly the same runtime type are compared further.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((RaycastCaseElement)obj);
        }
        public override int GetHashCode()
        {
            // A constant hash keeps wildcard-matching elements together, since their strings can
            // differ.
            return 0;
        }
        public string Data { get; set; }

        public static bool operator == (RaycastCaseElement a, string b)
        {
            if (ReferenceEquals(a, null) || b == null) return false;
            // Lengths must agree, so "1x3" matches "123" but not "12".
            if (a.Data.Length != b.Length) return false;

            for (int itr = 0; itr < a.Data.Length; itr++)
            {
                // A mismatch counts only when neither side has 'x' there, so "ax" against "bx"
                // fails at index 0.
                if (a.Data[itr] != b[itr] && a.Data[itr] != 'x' && b[itr] != 'x') return false;

            }
            return true;
        }
        public static bool operator != (RaycastCaseElement a, string b)
        {
            if (ReferenceEquals(a, null) || b == null) return true;
            if (a.Data.Length != b.Length) return true;

            for (int itr = 0; itr < a.Data.Length; itr++)
            {
                if (a.Data[itr] != b[itr] && a.Data[itr] != 'x' && b[itr] != 'x') return true;
            }
            return false;
        }
    }
}
