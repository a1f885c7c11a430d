/*
 * One credits section as read from the credits JSON; CreditsDataStore fills name_translated from
 * name.
 */
using System.Collections.Generic;

namespace RalreRel.Services
{
    public class CreditCategory
    {
        public string name { get; set; } = string.Empty;
        public string name_translated { get; set; } = string.Empty;
        public List<CreditPerson> participants { get; set; }

        public CreditCategory()
        {
        }

    }
}
