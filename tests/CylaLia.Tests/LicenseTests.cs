/*
 * Checks that RenvarenEvaluationLicenseProvider refuses an evaluation when its start lies more
 * than thirty days back or in the future. The start is stored in the current user's registry under
 * the product name of the licensed type's assembly. A refusal throws at design time when
 * exceptions are allowed, and otherwise returns null.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using Renvaren.License;
using Xunit;

namespace CylaLia.Tests
{
    public class LicenseTests
    {
        class DesigntimeContext : LicenseContext
        {
            public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
        }

        [Theory]
        [InlineData(-31)]   // the 30-day period is over
        [InlineData(100)]   // a start after today
        public void EvaluationIsRefusedOutsideItsPeriod(int startDays)
        {
            // The provider keeps the evaluation start under the product name of the licensed type's assembly.
            var instance = new Renvaren.Location.GeoPoint();
            string product = ((System.Reflection.AssemblyProductAttribute)Attribute.GetCustomAttribute(
                instance.GetType().Assembly, typeof(System.Reflection.AssemblyProductAttribute))).Product;
            DateTime start = DateTime.Today.AddDays(startDays);
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Renvaren\" + product))
            {
                // The key's default value holds Base64 of four bytes: day, month, then the year's
                // high and low byte. For example, a year value of 2048 gives 8 and 0.
                key.SetValue(null, Convert.ToBase64String(new byte[] { (byte)start.Day, (byte)start.Month, (byte)(start.Year >> 8), (byte)(start.Year & 0xff) }));
            }

            var provider = new RenvarenEvaluationLicenseProvider();
            Assert.Throws<RenvarenLicenseException>(() => provider.GetLicense(new DesigntimeContext(), instance.GetType(), instance, true));
            Assert.Null(provider.GetLicense(new DesigntimeContext(), instance.GetType(), instance, false));
            // At run time the provider returns null even when exceptions are allowed.
            Assert.Null(provider.GetLicense(LicenseManager.CurrentContext, instance.GetType(), instance, true));
        }
    }
}
