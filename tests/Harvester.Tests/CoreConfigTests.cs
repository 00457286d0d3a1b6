using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BayesClassifier;
using Harvester.core;
using Harvester.CoreLocalization;
using Harvester.Windows;
using HarvesterCore;
using HarvesterCore.activation;
using Newtonsoft.Json;
using Xunit;

namespace Harvester.Tests
{
    public class CoreConfigTests
    {
        [Fact]
        public void MaskFindsAddressesInTextOrHtmlAndSubstitutes()
        {
            const string text = "Write to info@shop.it today";
            const string html = "<p>Write to info@shop.it today</p><a href=\"mailto:sales@shop.it\">Sales</a>";
            var mask = new CoreMaskConfiguration { Mask = @"(\w+)@(\w+)\.it" };

            // Without ModeHTML only the text is searched, and each match is the whole address.
            Assert.Equal(new[] { "info@shop.it" }, new ResolverMask(mask, html).process(text).Select(m => m.Value));
            mask.ModeHTML = true;
            mask.Substitute = "$1 at $2";
            var found = new ResolverMask(mask, html).process(text);
            // In HTML mode the html is searched, so the mailto link is found too, and each match
            // is rewritten by the substitute.
            Assert.Equal(new[] { "info at shop", "sales at shop" }, found.Select(m => m.Value));
            // After substitution, Groups[0] holds the first captured group rather than the whole
            // match.
            Assert.Equal("sales", found[1].Groups[0].Value);

            mask.Mask = "(unclosed";
            // A pattern that does not parse throws when the resolver is built.
            Assert.ThrowsAny<System.ArgumentException>(() => new ResolverMask(mask, ""));
        }

        [Fact]
        public void RegionMaskPicksItsRegionInsideTheBase()
        {
            // Regions are searched only inside the Base match. [^\n]* stops at the line end, so
            // Napoli on the next line is not seen.
            var regions = new CoreRegionsConfiguration { Base = "Address:[^\n]*" };
            regions.Add(new CoreRegionConfiguration { Name = "North", Mask = "Milano|Torino" });
            regions.Add(new CoreRegionConfiguration { Name = "South", Mask = "Napoli" });
            const string text = "Address: via Roma 1, Milano\nShipped from Napoli";
            var resolver = new ResolverRegion();
            resolver.setBase(regions);

            resolver.Process(text);

            Assert.Equal(new[] { "North" }, resolver.Items.Select(r => r.Name));
            // The static Find gives the same names without a resolver's state.
            Assert.Equal(new[] { "North" }, ResolverRegion.Find(regions, text));
        }

        [Fact]
        public void BayesTeachesAndAnalyzeRanksWithinThresholds()
        {
            var filters = new CoreFiltersConfiguration();
            // The word is excluded before the resolver is built from these filters.
            filters.ClassifierExcludedWords.Add("the");
            var bayes = new ResolverBayes(filters);
            bayes.TeachCategory("sport", new StringReader("The team won the football match with a late goal"));
            bayes.TeachCategory("cooking", new StringReader("Bake the cake in the oven, then serve the pasta"));
            const string page = "Our team scored a goal in the match";

            Assert.Equal(2, bayes.Items.Count);
            Assert.False(((Category)bayes.Items[0]).storage.Phrases.ContainsKey("the"));
            // The common excluded words count for nothing, taught or analysed.
            Assert.Equal(8, ((Category)bayes.Items[0]).TotalWords);
            var settings = filters.ClassifierCategories;
            // A range of 0 to 100 lets every category through, highest score first.
            settings.MinPercent = 0;
            settings.MaxPercent = 100;
            Assert.Equal(new[] { "sport", "cooking" }, bayes.Analyze(new StringReader(page)));
            // The scores sum to 100. The margin allows for rounding.
            Assert.True(bayes.Items.Sum(c => c.Value) > 99.9);
            double score = bayes.Items[0].Value;
            bayes.Analyze(new StringReader(page + " the the the"));
            // Adding excluded words leaves the score unchanged.
            Assert.Equal(score, bayes.Items[0].Value, 6);
            settings.MinPercent = 50;
            // With a minimum of 50 only sport clears it.
            Assert.Equal(new[] { "sport" }, bayes.Analyze(new StringReader(page)));
            settings.MinPercent = 0;
            settings.MaxPercent = 50;
            Assert.Equal(new[] { "sport" }, bayes.Analyze(new StringReader(page)));
            settings.MaxPercent = 100;
            settings.MaxCategories = 1;
            // MaxCategories keeps only the top-ranked category.
            Assert.Equal(new[] { "sport" }, bayes.Analyze(new StringReader(page)));
            // A category deleted leaves the others' items in place, so a view keeps them selected.
            var sport = bayes.Items[0];
            var counts = new System.Collections.Generic.List<int>();
            // The count is recorded after every change, so a clear-and-refill would leave a 0
            // here.
            bayes.Items.CollectionChanged += (sender, e) => counts.Add(bayes.Items.Count);
            // Removing cooking from the settings removes its item from Items.
            settings.RemoveAt(1);
            Assert.Same(sport, bayes.Items.Single());
            Assert.DoesNotContain(0, counts);
        }

        [Fact]
        public void FilterCollectionFollowsItsSource()
        {
            var source = new ObservableCollection<CoreRegionConfiguration>();
            var list = new FilterCollection<RegionResult, CoreRegionConfiguration>();
            var early = new RegionResult { Name = "read before binding" };
            list.Add(early);
            // An item added before binding is copied into the source. After that the list follows
            // the source's adds and removes.
            list.copyToSource(source);
            var added = new CoreRegionConfiguration { Name = "added" };

            source.Add(added);
            Assert.Equal(new[] { early.storage, added }, list.Select(m => m.storage));
            source.Remove(early.storage);
            Assert.Equal(new[] { added }, list.Select(m => m.storage));
        }

        [Fact]
        public void ConfigurationRoundTripsWithRegionsBaseAndCategorySettings()
        {
            var config = new CoreConfiguration();
            config.Filters.ClassifierRegions.Base = "Address:.*";
            config.Filters.ClassifierRegions.Add(new CoreRegionConfiguration { Name = "North", Mask = "Milano" });
            config.Filters.ClassifierCategories.MinPercent = 42;
            config.Filters.ClassifierCategories.Add(new CategoryStorage { Name = "sport" });

            // Base and MinPercent sit on collection types beside their items. A plain Json.NET
            // array would lose them, so the round trip checks both.
            var copy = JsonConvert.DeserializeObject<CoreConfiguration>(JsonConvert.SerializeObject(config));

            Assert.Equal("Address:.*", copy.Filters.ClassifierRegions.Base);
            Assert.Equal("Milano", copy.Filters.ClassifierRegions.Single().Mask);
            Assert.Equal(42, copy.Filters.ClassifierCategories.MinPercent);
            Assert.Equal("sport", copy.Filters.ClassifierCategories.Single().Name);
        }

        [Fact]
        public void ProjectSelectionKeepsAllowedMasksInOrderAndCategoriesTwoWays()
        {
            // As the project window's lists make them: General first, then the name.
            var general = new CoreProjectGeneral();
            var email = new MaskSelectionModel { General = general, Name = "Email" };
            var phone = new MaskSelectionModel { General = general, Name = "Phone" };
            // Allow appends to MasksAllow in the order it is set.
            email.Allow = true;
            phone.Allow = true;

            email.MoveDown();
            Assert.Equal(new[] { "Phone", "Email" }, general.MasksAllow.Select(m => m.Name));
            // Email was moved below Phone, so Phone is now first.
            Assert.False(phone.IsNotFirst);
            phone.Deny = true;
            Assert.Equal(new[] { "Email" }, general.MasksAllow.Select(m => m.Name));
            // Deny takes the mask out of the allowed list, and a mask not in the list has Index
            // -1.
            Assert.Equal(-1, phone.Index);

            var north = new RegionSelectionModel { General = general, Name = "North" };
            var south = new RegionSelectionModel { General = general, Name = "South" };
            north.Allow = true;
            south.Allow = true;
            south.MoveUp();
            Assert.Equal(new[] { "South", "North" }, general.RegionsAllow.Select(r => r.Name));
            // Moving regions leaves the mask order untouched.
            Assert.Equal(new[] { "Email" }, general.MasksAllow.Select(m => m.Name));

            var sport = new CategorySelectionModel { General = general, Name = "sport" };
            // For categories, allowed and denied are separate lists, so a name can be in both.
            sport.Allow = sport.Deny = true;
            Assert.True(general.CategoriesAllow.Contains("sport") && general.CategoriesDeny.Contains("sport"));
            // The link filter's choices, for an enum type or its nullable form.
            LocalizationCore.SetLocalizationEngine(new LocalizationCore());
            // The nullable form of the enum gives the same members as the enum itself.
            var choices = (EnumerationExtension.EnumerationMember[])new EnumerationExtension(typeof(LinkFilterType?)).ProvideValue(null);
            Assert.Equal(Enum.GetValues(typeof(LinkFilterType)).Cast<object>(), choices.Select(c => c.Value));
        }

        [Fact]
        public void LicenceCheckEndsFailed()
        {
            object reported = null;
            // StateChanged and State are static, so the handler sees this activation's report.
            CoreAuthorize.StateChanged += (sender, state) => reported = state;

            // A new configuration's activation ends Failed, and the event reports the same state.
            new CoreConfiguration().Activation.Activate();

            Assert.Equal(CoreAuthorize.AuthState.Failed, CoreAuthorize.State);
            Assert.Equal(CoreAuthorize.AuthState.Failed, reported);
            Assert.False(CoreAuthorize.IsActivated);
        }
    }
}
