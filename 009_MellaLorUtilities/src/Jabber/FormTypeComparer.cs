using System.Collections;

namespace MellaLor.Utilities.Jabber
{
    /// <summary>
    /// Orders data forms by their FORM_TYPE, byte-wise, as the entity capabilities hash (XEP-0115)
    /// asks.
    /// </summary>
    public class FormTypeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var left = x as jabber.protocol.x.Data;
            var right = y as jabber.protocol.x.Data;
            return string.CompareOrdinal(left != null ? left.FormType : null, right != null ? right.FormType : null);
        }
    }
}
