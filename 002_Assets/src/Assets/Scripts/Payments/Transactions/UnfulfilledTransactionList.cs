/*
 * Holds CompletedTransaction objects for the JsonSerializable stream serializer under the key
 * unfulfilledTransactions; the property returns the live list, so edits through it are what gets
 * serialized.
 */
using System.Collections.Generic;

namespace TalreRia.Payments
{
    public class UnfulfilledTransactionList : JsonSerializable.ISerializable
    {
        private List<CompletedTransaction> _unfulfilledTransactions;

        public UnfulfilledTransactionList()
        {
            _unfulfilledTransactions = new List<CompletedTransaction>();
        }

        public UnfulfilledTransactionList(IEnumerable<CompletedTransaction> paymentTransactions)
        {
            // Copies the sequence into a new list, so later changes to the source don't show here;
            // a null argument throws.
            _unfulfilledTransactions = new List<CompletedTransaction>(paymentTransactions);
        }

        public List<CompletedTransaction> UnfulfilledTransactions
        {
            get { return _unfulfilledTransactions; }
        }

        public void Serialize(JsonSerializable.IStreamSerializer s)
        {
            // Passed by ref so the serializer can replace the list when reading.
            s.SerializeList("unfulfilledTransactions", ref _unfulfilledTransactions);
        }
    }
}
