/*
 * Checks that RegistrationBusinessManager refuses bad input or credentials with a FaultException
 * before it reaches the licence. Once past those checks, it fails for want of the key.
 */
using System.ServiceModel;
using BelvaTro.Services.ServiceManager;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Without the vendor's licence and key (BELVATRO_KEY) every job here refuses once it reaches them.
    /// </summary>
    public class RegistrationBusinessManagerTests : DbTest
    {
        private readonly RegistrationBusinessManager manager = new RegistrationBusinessManager();

        [Fact]
        public void RegisterUserRefusesAnEmptyFieldThenTheMissingLicence()
        {
            // A fourth argument of a single space counts as empty, and it must be refused before
            // the licence is touched, or the key error would surface first.
            FaultException fault = Assert.Throws<FaultException>(() => manager.RegisterUser("cassa9", "pw", Company, " ", "RETAIL", "soa"));
            Assert.Equal("Nessun magazzino specificato", fault.Message);
            AssertNeedsTheKey(() => manager.RegisterUser("cassa9", "pw", Company, "01", "RETAIL", "soa"));
        }

        [Fact]
        public void SetRegistrationCodeChecksTheCredentialsThenNeedsTheKey()
        {
            // An unknown till and a wrong password give the same message, so the message does not
            // show which of the two was wrong.
            Assert.Equal("Credenziali fornite non corrette", Assert.Throws<FaultException>(() => manager.SetRegistrationCode(8, "segreta", "code")).Message);
            Assert.Equal("Credenziali fornite non corrette", Assert.Throws<FaultException>(() => manager.SetRegistrationCode(7, "errata", "code")).Message);
            AssertNeedsTheKey(() => manager.SetRegistrationCode(7, "segreta", "code"));
        }

        [Fact]
        public void SetNewRegistrationCodeChecksTheTillThenNeedsTheKey()
        {
            // Only the till is checked here, since no password is passed.
            Assert.Equal("Credenziali fornite non corrette", Assert.Throws<FaultException>(() => manager.SetNewRegistrationCode(8, "code")).Message);
            AssertNeedsTheKey(() => manager.SetNewRegistrationCode(7, "code"));
        }

        [Fact]
        public void GetRegistrationDataRefusesWithoutTheLicence()
        {
            AssertNeedsTheKey(() => manager.GetRegistrationData());
        }
    }
}
