/*
 * Plain value type holding one account's fields; the ID and Pseudo setters are marked as used
 * implicitly.
 */
using System;
using JetBrains.Annotations;

namespace ApiClient
{
    public struct User
    {
        public int ID { get; [UsedImplicitly] set; }

        public string Pseudo { get; [UsedImplicitly] set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public DateTime RegisterDate { get; set; }
    }
}
