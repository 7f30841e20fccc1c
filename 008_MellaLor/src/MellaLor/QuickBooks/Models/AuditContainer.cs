/*
 * Serializable list holding items of type T, each wrapped in Auditable.
 */
using MellaLor.QuickBooks.Workflow;

namespace MellaLor.QuickBooks.Models
{
    public class AuditContainer<T> : SerializeableContainer<Auditable<T>> where T : class
    {
    }
}
