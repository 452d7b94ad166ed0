/*
 * Checks the Utils helpers for IPv4 text, subnet masks and adapter lookup against this machine's
 * own adapters, and the web link built by HelpTopics, which is reached through reflection.
 */
using System;
using System.Net;
using Xunit;

namespace GarroTro.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ValidateIPv4TakesFourByteFieldsOnly()
        {
            Assert.True(Utils.ValidateIPv4("192.168.0.255"));
            // A field above 255, three fields, or whitespace must all be refused.
            Assert.False(Utils.ValidateIPv4("192.168.0.256"));
            Assert.False(Utils.ValidateIPv4("192.168.0"));
            Assert.False(Utils.ValidateIPv4(" "));
        }

        [Fact]
        public void TheSubnetMaskIsThatOfTheAdapterHoldingTheAddress()
        {
            Assert.Equal(IPAddress.Parse("255.0.0.0"), Utils.GetSubnetMask(IPAddress.Loopback));
            Assert.Throws<ArgumentException>(() => Utils.GetSubnetMask(IPAddress.Parse("203.0.113.9")));
        }

        [Fact]
        public void AnUnknownAdapterHasNoAddress()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail this.
            Assert.Throws<Exception>(() => Utils.GetNicIPAddress("no such adapter"));
        }

        [Fact]
        public void OnlyMainPanel1GetsATopicLink()
        {
            object topics = Activator.CreateInstance(typeof(Utils).Assembly.GetType("GarroTro.HelpTopics"));
            Func<string, object> link = name => topics.GetType().GetMethod("GetWebLink").Invoke(topics, new object[] { name });
            // Names are matched case-sensitively: only "MainPanel1" gets the topic query, and
            // "Mainpanel1" falls back to the bare page.
            Assert.Equal("https://www.vendor.example/helptopics.html?topic=001", link("MainPanel1"));
            Assert.Equal("https://www.vendor.example/helptopics.html", link("Mainpanel1"));
        }
    }
}
