using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// A cancel after the free-cancellation day (three days before check-in in stubs/inventory.json)
    /// is charged the whole stay; DOTW completes it only when the charge is echoed as penaltyApplied.
    /// </summary>
    public class CancelChargeTests
    {
        [Fact]
        public void ACancelTwoDaysBeforeCheckInAnswersTheChargeOfTheStay()
        {
            foreach (string agent in new[] { "dow", "tot" })
            {
                SupplierChain chain = new SupplierChain(agent, 1, 1, 2);
                XmlNode room = SupplierChain.Rooms(chain.Price(chain.Search(), "Creek View Inn"))[0];
                chain.CheckRates(room);
                XmlNode cancel = chain.Cancel(chain.Book(room));
                Assert.Equal(SupplierChain.SupplierTotal(agent, 60m, 1.0m), SupplierChain.Amount(cancel["CancellationCharge"]));
            }
        }
    }
}
