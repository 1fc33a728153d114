/*
 * Tests the subscription tab's view model against the reset server. Expanding tree nodes loads
 * children with their Parent links set. Subscribe commands toggle items in SubscribeDict and
 * persist them. The results are checked both in the dictionary and in the server's subscription
 * list for peer 3402000000.
 */
using System.Collections.Generic;
using System.Linq;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.DeviceShare.ViewModel;
using JALLATIX.CU.DeviceShareBusiness;
using JALLATIX.EIVS.Service.Proxy;
using Xunit;

namespace JALLATIX.CU.DeviceShare.Tests
{
    /// <summary>
    /// The subscription tab: expanding peers and devices, subscribing and cancelling items, their status.
    /// </summary>
    public class DirSubscribeTests
    {
        private readonly DirSubscribeViewModel viewModel = new DirSubscribeViewModel();
        private readonly ExDomainTreeItemViewModel east;

        /// <summary>
        /// xUnit builds a fresh instance per test, so the server is reset and peer 3402000000 is
        /// expanded before each test, giving every test the peer's first level of children.
        /// </summary>
        public DirSubscribeTests()
        {
            PlatformServer.Reset();
            east = new ExDomainTreeItemViewModel(new DevShareBusiness().GetExDomainList().First(p => p.ExDomainCode == "3402000000"));
            viewModel.NodeExpand(east);
        }

        private ShareDevTreeItemViewModel Child(TreeItemBase parent, string code)
        {
            // Child codes seen here are an ID, '#', then a domain code. First throws if the child
            // is missing, which fails the test at the lookup.
            return parent.Children.OfType<ShareDevTreeItemViewModel>().First(p => p.Code == code);
        }

        private List<string> ServerSubscriptions()
        {
            // Reads the subscriptions stored on the server for the peer, so tests check what was
            // persisted and not only SubscribeDict.
            return new DevShareOutBusiness().GetCatalogSubscribeList("3402000000").Select(p => p.LocalDevCode).ToList();
        }

        [Fact]
        public void ExpandingAPeerAndADeviceLoadsTheirChildren()
        {
            Assert.Equal(3, east.Children.Count);
            // Every child loaded by the expansion must point back to the node that was expanded.
            Assert.All(east.Children, p => Assert.Same(east, p.Parent));

            var recorder = Child(east, "34020000001180000001#3402000000");
            viewModel.NodeExpand(recorder);

            var channel = Assert.Single(recorder.Children);
            Assert.Equal("34020000001310000021#3402000000", channel.Code);
            Assert.Same(recorder, channel.Parent);
        }

        [Fact]
        public void SubscribingAnItemTogglesItWithItsSubscribedDescendants()
        {
            var roads = Child(east, "1#3402000000");
            viewModel.NodeExpand(roads);
            // Subscribing the children marks two of them and sends a channel to the server.
            // SubscribeItemCommand then toggles roads itself into SubscribeDict.
            viewModel.SubscribeChildrenCommand.Execute(roads);
            Assert.Equal(2, roads.Children.Count(p => DirSubscribeViewModel.IsSubscribed(p, viewModel.SubscribeDict)));
            Assert.Contains("34020000001310000011#3402000000", ServerSubscriptions());

            viewModel.SubscribeItemCommand.Execute(roads);
            Assert.Contains("1#3402000000", viewModel.SubscribeDict);

            // A second execution toggles roads off together with its subscribed descendants,
            // emptying SubscribeDict and removing both codes from the server.
            viewModel.SubscribeItemCommand.Execute(roads);
            Assert.Empty(viewModel.SubscribeDict);
            Assert.DoesNotContain("1#3402000000", ServerSubscriptions());
            Assert.DoesNotContain("34020000001310000011#3402000000", ServerSubscriptions());
        }

        [Fact]
        public void ItemsUnderASubscribedPeerShowAsSubscribed()
        {
            var square = Child(east, "34020000001310000031#3402000000");
            Assert.False(DirSubscribeViewModel.IsParentSubscribed(square, viewModel.SubscribeDict));

            // The peer's subscription is stored on the server as its code joined to another domain
            // code. The square is then not subscribed in its own right, only through its parent.
            viewModel.SubscribeItemCommand.Execute(east);

            Assert.Contains("3402000000#3401000000", ServerSubscriptions());
            Assert.False(DirSubscribeViewModel.IsSubscribed(square, viewModel.SubscribeDict));
            Assert.True(DirSubscribeViewModel.IsParentSubscribed(square, viewModel.SubscribeDict));
        }
    }
}
