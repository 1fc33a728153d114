/*
 * Tests the share dialogs' view models against the reset platform server: an add-entry dialog
 * saved through DevShareBusiness, a quality diagnosis whose state outlives the dialog, sharing to
 * other domains, and a validity period. Each test builds dialogs directly and drives them through
 * their OK commands. Outcomes are read from DialogResult, error lists and the last message box
 * text. Where a result is persisted, it is checked again through a business query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel.DeviceTree;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.DeviceShare.ViewModel;
using JALLATIX.CU.DeviceShare.ViewModel.DeviceShare;
using JALLATIX.CU.DeviceShare.ViewModel.DirSubscribe;
using JALLATIX.CU.DeviceShareBusiness;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.EIVS.Service.Proxy;
using Xunit;

namespace JALLATIX.CU.DeviceShare.Tests
{
    /// <summary>
    /// The dialogs' view models: add a catalogue entry, quality diagnosis, share to other domains, validity period.
    /// </summary>
    public class DialogTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this object is fresh each time. It is handed to
        /// every add dialog and also used by CatalogueIDs, so a dialog's save and the later query
        /// go through the same object.
        /// </summary>
        private readonly DevShareBusiness business = new DevShareBusiness();

        public DialogTests()
        {
            // Runs before every test. Resetting the server and clearing LastMessage stops one
            // test's saved entries, running diagnosis or message from leaking into another test's
            // assertions.
            PlatformServer.Reset();
            ResourcesService.MergeLanguageByAddInNames("CUDeviceShare", false);
            MessageBoxDialog.LastMessage = null;
        }

        private AddGroupViewModel NewAddGroup(string exDomainCode, string name, string deviceID, params string[] shareIDs)
        {
            // First throws if no peer has this code. The protocol type copied into the dialog is
            // what makes peer 3402000000 follow different ID rules from 3403000000 in
            // EntryFieldsFollowTheirRules.
            var protocol = business.GetExDomainList().First(p => p.ExDomainCode == exDomainCode).ProtocolType;
            // shareIDs become the set of IDs the dialog treats as already taken, which is how
            // DuplicateIDsAreRefused triggers the local refusal.
            return new AddGroupViewModel
            {
                ParentID = string.Empty,
                Business = business,
                ShareIDs = new HashSet<string>(shareIDs),
                ExDomainCode = exDomainCode,
                ProtocolType = protocol,
                DeviceName = name,
                DeviceID = deviceID
            };
        }

        private List<string> CatalogueIDs(string exDomainCode)
        {
            // Lists only camera entries of the peer's external-domain catalogue, with a fresh hook
            // that is never cancelled.
            return business.GetShareCataLogList(exDomainCode, DevShareDirectType.ExDomain, new List<DevEnum> { DevEnum.Camera }, new CancelableHook())
                .Select(p => p.DeviceID).ToList();
        }

        [Fact]
        public void AddedEntryIsSavedToTheServer()
        {
            var dialog = NewAddGroup("3403000000", "Front Desk", "34030000001310000099");

            // A successful save sets DialogResult true and leaves AddErrorList empty. The ID is
            // then confirmed on the server rather than in the dialog.
            dialog.OKCommand.Execute(null);

            Assert.True(dialog.DialogResult);
            Assert.Empty(dialog.AddErrorList);
            Assert.Contains("34030000001310000099", CatalogueIDs("3403000000"));
        }

        [Fact]
        public void DuplicateIDsAreRefused()
        {
            var known = NewAddGroup("3403000000", "Front Desk", "34030000001310000099", "34030000001310000099");
            known.OKCommand.Execute(null);
            // NotEqual(true) is used instead of False, because a refused dialog may leave
            // DialogResult unset.
            Assert.NotEqual(true, known.DialogResult);
            Assert.Equal("The device ID already exists.", MessageBoxDialog.LastMessage);

            // An ID that another entry of the peer holds is refused by the server and reported.
            var held = NewAddGroup("3403000000", "Front Desk", "34030000001310000001");
            // The local set is empty here, so the refusal comes from the server as a single error
            // whose code 20001 also appears in its description.
            held.OKCommand.Execute(null);
            var error = Assert.Single(held.AddErrorList);
            Assert.Equal("20001", error.DevErrorCode);
            Assert.Contains("20001", error.DevErrorCodeDes);
        }

        [Fact]
        public void EntryFieldsFollowTheirRules()
        {
            var badName = NewAddGroup("3403000000", "Front<Desk", "34030000001310000099");
            // After CanExecute and IsErrorInPage have run on the name with '<', the page is in
            // error and the 1 to 40 character message is shown. A 5-digit ID also blocks OK, while
            // this 20-digit one is accepted for peer 3403000000.
            Assert.False(badName.OKCommand.CanExecute(null));
            Assert.True(badName.IsErrorInPage());
            Assert.Equal("Enter 1 to 40 characters without special characters.", MessageBoxDialog.LastMessage);
            Assert.False(NewAddGroup("3403000000", "Front Desk", "12345").OKCommand.CanExecute(null));
            Assert.True(NewAddGroup("3403000000", "Front Desk", "34030000001310000099").OKCommand.CanExecute(null));

            // GB28181 peers take 18 digits ending in 90 or 99 only.
            var twenty = NewAddGroup("3402000000", "Front Desk", "34020000001310000099");
            // The GB28181 rule is applied when OK executes and is reported by message box. A
            // 20-digit ID is refused for peer 3402000000, while the 18-digit ID ending in 90 is
            // saved.
            twenty.OKCommand.Execute(null);
            Assert.NotEqual(true, twenty.DialogResult);
            Assert.StartsWith("For GB28181", MessageBoxDialog.LastMessage);
            var eighteen = NewAddGroup("3402000000", "Front Desk", "340200000013100090");
            eighteen.OKCommand.Execute(null);
            Assert.True(eighteen.DialogResult);
        }

        [Fact]
        public void DiagnosisStartsOnlyWhenNoneRuns()
        {
            // Diagnosis state lives on the server, so separate view models see each other's run.
            // The first dialog starts one, the second is refused while it runs, and after the wait
            // a new dialog reads it as finished and may start again.
            var first = new QualityDiagnoseViewModel();
            Assert.Equal("No diagnosis yet", first.DiagnoseStatus);
            first.OkCommand.Execute(null);
            Assert.True(first.DialogResult);
            Assert.Equal("Diagnosis running", first.DiagnoseStatus);

            var second = new QualityDiagnoseViewModel();
            second.OkCommand.Execute(null);
            Assert.NotEqual(true, second.DialogResult);
            Assert.Equal("A diagnosis is running or its status cannot be read.", MessageBoxDialog.LastMessage);

            // The sleep has to outlast the diagnosis run; a shorter wait would find it still
            // running and the third dialog would not show it as finished.
            Thread.Sleep(3500);
            var third = new QualityDiagnoseViewModel();
            Assert.Equal("Diagnosis finished", third.DiagnoseStatus);
            third.OkCommand.Execute(null);
            Assert.True(third.DialogResult);
        }

        [Fact]
        public void DiagnosisChecksOutsideOneTo256AreRefused()
        {
            // 0 and 257 are the values just outside the accepted range of 1 to 256.
            foreach (int count in new[] { 0, 257 })
            {
                var dialog = new QualityDiagnoseViewModel { DiagnoseNumPer = count };
                dialog.OkCommand.Execute(null);
                Assert.NotEqual(true, dialog.DialogResult);
            }
            // Status NONE shows no diagnosis reached the server, so both counts were refused
            // before any start.
            Assert.Equal("NONE", new DevShareOutBusiness().GetDiagnoseStatus());
        }

        [Fact]
        public void ShareToOtherNeedsASelectedDomain()
        {
            var domains = business.GetExDomainList().Select(p => new ExDomainTreeItemViewModel(p)).ToList();
            var dialog = new ShareToOtherViewModel(domains[0]);
            // The tip names the domain passed to the constructor, here the first peer listed.
            Assert.Equal("Share the catalogue of East Platform to the selected external domains.", dialog.ShareToOtherExDomainsTip);
            var selected = new List<ExDomainTreeItemViewModel>();
            // The delegate closes over this list, so adding to it later changes what CanExecute
            // sees without rebuilding the dialog.
            dialog.GetSelectedItems = () => selected;

            Assert.False(dialog.OKCommand.CanExecute(null));
            selected.Add(domains[1]);
            Assert.True(dialog.OKCommand.CanExecute(null));
            dialog.OKCommand.Execute(null);
            Assert.True(dialog.DialogResult);
        }

        [Fact]
        public void ValidityStartMayNotFollowItsEnd()
        {
            var period = new DirSubscribeTimeViewModel { StartTime = new DateTime(2026, 2, 1), EndTime = new DateTime(2026, 1, 1) };
            period.OKCommand.Execute(null);
            // A refused period leaves DialogResult null rather than false. Equal start and end
            // times are then accepted, so only a start strictly after the end is refused.
            Assert.Null(period.DialogResult);
            Assert.Equal("The start time cannot be later than the end time.", MessageBoxDialog.LastMessage);

            period.EndTime = period.StartTime;
            period.OKCommand.Execute(null);
            Assert.True(period.DialogResult);
        }
    }
}
