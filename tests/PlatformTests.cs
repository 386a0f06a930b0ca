/*
 * Tests platform messaging, payment and permission code on a harness that records log lines and
 * steps frames. The constructor initializes PlatMsgManager and then creates a payment component
 * carrying order data, and each test triggers calls and checks what reached the logs.
 */
using System.Linq;
using Game.Scripts.Main;
using Game.Scripts.Main.Platform;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlatformTests : Harness
    {
        private CrossPlatformTestComponent _payments;

        public PlatformTests()
        {
            PlatMsgManager.Instance.Init();
            // Every test gets a new payment component whose Data is the order id later expected in
            // a delivered message.
            _payments = new GameObject("payments").AddComponent<CrossPlatformTestComponent>();
            _payments.Data = "order-1";
        }

        /// <summary>
        /// Counts only messages the manager actually dispatched, not requests that were sent.
        /// </summary>
        private string[] Delivered() => Logs.Where(l => l.StartsWith("PlatMsgManager.OnPlatformMsg")).ToArray();

        [Fact]
        public void PaymentsAnswerUnpaidThroughThePlatformQueueInOrder()
        {
            _payments.OnAliPay();
            _payments.OnWxPay();
            // Injects a raw JSON message the same way the native side would send one to the
            // platform object.
            GameObject.Find("PlatformComponent").SendMessage("OnMessage", "{\"MsgId\": 31}");
            Assert.Empty(Delivered());
            // Nothing is delivered before this frame, so queued messages are dispatched only when
            // the frame runs.
            PlayerLoop.Frame();

            var delivered = Delivered();
            Assert.Equal(2, delivered.Length);
            // Three triggers give two deliveries: message 31 first, carrying the order id, then
            // message 21, both with ParamInt1 0.
            Assert.Contains("MsgId = 31, ParamInt1 = 0", delivered[0]);
            Assert.Contains("ParamString1 = \"order-1\"", delivered[0]);
            Assert.Contains("MsgId = 21, ParamInt1 = 0", delivered[1]);
            Assert.Contains(Logs, l => l.StartsWith("KeyNotFoundException"));
        }

        [Fact]
        public void ApplePayStopsWhenPaymentsAreUnavailable()
        {
            _payments.OnApplePay();
            PlayerLoop.Frame();
            // No native request 401 is logged, so Apple Pay returns before reaching the native
            // side.
            Assert.DoesNotContain(Logs, l => l.StartsWith("native side: request 401"));
            Assert.Empty(Delivered());
        }

        [Fact]
        public void StoragePermissionIsAskedOnlyWhileMissing()
        {
            PermissionManager.Instance.RequestStoragePermission();
            PermissionManager.Instance.RequestStoragePermission();
            // Two calls log only one request, so the second call does not ask again.
            Assert.Single(Logs, l => l.StartsWith("Permission request"));
            var called = false;
            PermissionManager.Instance.ShowExplanationDialog(() => called = true);
            // The explanation callback runs synchronously, since it is checked right after the
            // call.
            Assert.True(called);
        }
    }
}
