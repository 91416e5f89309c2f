/*
 * Covers traits, trait values on plots, values saved and read as text, and templates that list
 * traits with their sort order. The helpers NewMap, AddPlot, At and Fields come from
 * MapDatabaseTests through using static. A trait value is keyed by plot id, sub-plot id (0 for the
 * plot itself), trait id and a repetition date RepId. A trait not keyed by date uses
 * SqlDateTime.Null. SaveTraitData, GetTraitDataString and RemoveTraitData take a TraitQuery built
 * from a MapTraitTemplateInfo, which pairs a TraitTemplates row with its Trait.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Linq;
using Velviza.FRS.Database;
using Velviza.FRS.Database.Cache;
using Velviza.Frs.Database.Data;
using Xunit;
using static Velviza.Frs.Database.Tests.MapDatabaseTests;

namespace Velviza.Frs.Database.Tests
{
    /// <summary>Traits, templates and plot values; among the singletons, as SystemData.Instance formats dates.</summary>
    [Collection(TestEnvironment.Singletons)]
    public class MapDatabaseTraitTests
    {
        /// <summary>
        /// A fixed repetition date, so RepId keys and expected date text are the same on every run.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 5);

        /// <summary>
        /// Length and Precision are fixed at 10 and 2. The repetitive flag decides whether
        /// GetTraitsAsList reports the trait as a plain trait or through its repetitions.
        /// </summary>
        private static int AddTrait(MapDatabase db, string name, Trait.TraitType type, bool repetitive)
        {
            return db.AddTraitRecord(new Trait { Name = name, Type = type, Length = 10, Precision = 2, Repetitive = repetitive });
        }

        [Fact]
        public void TraitsAndTraitDataAreAddedReadUpdatedAndDeleted()
        {
            MapDatabase db = NewMap();
            var trait = new Trait { Name = "Yield", Description = "bu", Type = Trait.TraitType.Double, Length = 6, Precision = 2,
                                    DataSource = Trait.TraitDataSource.HmWeight, DefaultValue = 2.5f, SystemTrait = true };
            trait.TraitId = db.AddTraitRecord(trait);
            Assert.Equal(trait, db.ReadTraitRecord(trait.TraitId));
            Assert.Equal(trait, db.ReadTraitRecord("Yield"));
            trait = new Trait { TraitId = trait.TraitId, Name = "Stand", Description = "count", Type = Trait.TraitType.Int, Length = 4,
                                Repetitive = true, DataSource = Trait.TraitDataSource.Gps, DefaultValue = 3 };
            db.UpdateTrait(trait);
            Assert.Equal(trait, db.ReadTraitRecord(trait.TraitId));

            int plotId = AddPlot(db, 1, 1);
            var data = new TraitData { PlotId = plotId, TraitId = trait.TraitId, RepId = Day, NumericData = 4 };
            data.TraitDataId = db.AddTraitDataRecord(data);
            Assert.Equal(Fields(data), Fields(db.ReadTraitDataRecord(data.TraitDataId)));
            // The same record is found by its own id and by the plot, sub-plot 0, trait and RepId
            // key.
            Assert.Equal(Fields(data), Fields(db.ReadTraitDataRecord(plotId, 0, trait.TraitId, Day)));
            // The update stores every field as given, including a Type that differs from the
            // trait's own type.
            data = new TraitData { TraitDataId = data.TraitDataId, PlotId = plotId, TraitId = trait.TraitId, RepId = Day, Exported = true,
                                   SequenceNumber = 6, Type = Trait.TraitType.DateTime, DateData = Day.AddDays(1), StringDataId = 8 };
            db.UpdateTraitDataRecord(data);
            Assert.Equal(Fields(data), Fields(db.ReadTraitDataRecord(data.TraitDataId)));
            db.DeleteTraitDataRecord(data);
            Assert.Null(db.ReadTraitDataRecord(data.TraitDataId));

            db.AddTraitDataRecord(data);
            // DeleteTrait also removes the trait data re-added just above, which leaves the count
            // at 0.
            db.DeleteTrait(trait);
            Assert.Null(db.ReadTraitRecord(trait.TraitId));
            Assert.Equal(0, db.GetRecordCountForTraitData());
            db.Disconnect();
        }

        [Fact]
        public void TraitDataIsListedCountedFoundAndAllDeleted()
        {
            MapDatabase db = NewMap();
            int plotId = AddPlot(db, 1, 1);
            int subPlotId = db.AddSubPlotRecord(new SubPlot { PlotId = plotId, DisplayPlotPosition = At(1, 1) });
            int dated = AddTrait(db, "Height", Trait.TraitType.Int, true);
            int plain = AddTrait(db, "Notes", Trait.TraitType.String, false);
            int undated = AddTrait(db, "Vigor", Trait.TraitType.Int, true);
            var key = new PlotKey(plotId, 0);
            // The first value is on a sub-plot and dated a week after Day.
            db.AddTraitDataRecord(new TraitData { PlotId = plotId, SubPlotId = subPlotId, TraitId = dated, RepId = Day.AddDays(7) });
            Assert.False(db.PlotHasData(key, false));
            // The key is the plot itself, and the flag decides whether values on its sub-plots
            // count. Only the true form sees the sub-plot record.
            Assert.True(db.PlotHasData(key, true));
            db.AddTraitDataRecord(new TraitData { PlotId = plotId, SubPlotId = subPlotId, TraitId = dated, RepId = Day });
            db.AddTraitDataRecord(new TraitData { PlotId = AddPlot(db, 1, 2), TraitId = dated, RepId = Day });
            int stringId = db.AddStringData(new string('n', 300));
            // 300 characters need a two-record string chain.
            db.AddTraitDataRecord(new TraitData { PlotId = plotId, TraitId = plain, StringDataId = stringId });
            Assert.True(db.PlotHasData(key, false));

            var traits = new List<Trait>();
            var reps = new List<TraitRep>();
            db.GetTraitsAsList(ref traits, ref reps);
            Assert.Equal(new[] { plain }, traits.Select(t => t.TraitId));
            // The plain, non-repetitive trait is listed as a trait. Each repetitive trait yields
            // one rep per distinct RepId in its data, in date order. Vigor has no data, so it gets
            // a single rep dated today.
            Assert.Equal(new[] { dated + "@" + Day, dated + "@" + Day.AddDays(7), undated + "@" + DateTime.Now.Date },
                         reps.Select(r => r.TraitId + "@" + r.RepId));
            Assert.Equal(4, db.GetRecordCountForTraitData());
            // There are four records in all: two on the sub-plot, one on the second plot and one
            // plain value. Three of them belong to Height.
            Assert.Equal(3, db.GetRecordCountForTraitData(dated));

            db.DeleteAllTraitDataRecords();
            Assert.Equal(0, db.GetRecordCountForTraitData());
            // Deleting all trait data also frees the string chain referenced by the plain value.
            Assert.Null(db.GetStringData(stringId));
            Assert.False(db.PlotHasData(key, true));
            db.Disconnect();
        }

        /// <summary>
        /// Each row holds the type, a first value and its expected text, then a second value and
        /// its text. A null text means the expected text is the value formatted by
        /// SystemData.Instance. Precision 2 turns 34.5 into "34.50", and 450 characters exercise
        /// the string chain.
        /// </summary>
        public static IEnumerable<object[]> TraitValues()
        {
            yield return new object[] { Trait.TraitType.Int, 7, "7", 9, "9" };
            yield return new object[] { Trait.TraitType.Double, 34.5, "34.50", 0.4, "0.40" };
            yield return new object[] { Trait.TraitType.DateTime, Day, null, Day.AddDays(1), null };
            yield return new object[] { Trait.TraitType.String, new string('x', 450), new string('x', 450), "short", "short" };
        }

        [Theory]
        [MemberData(nameof(TraitValues))]
        public void TraitDataIsSavedReadAndRemovedForEachType(Trait.TraitType type, object first, string firstText, object second, string secondText)
        {
            MapDatabase db = NewMap();
            int plotId = AddPlot(db, 1, 1);
            var trait = new Trait { Name = "Trait", Type = type, Length = 10, Precision = 2 };
            trait.TraitId = db.AddTraitRecord(trait);
            var info = new MapTraitTemplateInfo(new TraitTemplates { TraitId = trait.TraitId, RepId = SqlDateTime.Null }, trait);
            var query = new TraitQuery(At(1, 1), null, info);
            var key = new PlotKey(plotId, 0);
            // The boxed value's runtime type picks the matching TraitSaveData constructor.
            Func<object, TraitSaveData> save = value =>
                value is int ? new TraitSaveData((int)value, info) : value is double ? new TraitSaveData((double)value, info)
                : value is DateTime ? new TraitSaveData((DateTime)value, info) : new TraitSaveData((string)value, info);
            Func<object, string, string> text = (value, given) => given ?? SystemData.Instance.GetDateTimeString((DateTime)value);

            Assert.False(db.PlotHasData(plotId));
            // SaveTraitData returns the text of the value it stored, which matches what
            // GetTraitDataString reads afterwards.
            Assert.Equal(text(first, firstText), db.SaveTraitData(key, query, save(first)));
            Assert.Equal(text(first, firstText), db.GetTraitDataString(key, query));
            Assert.True(db.PlotHasData(plotId));
            // The first value's string id is kept so the overwrite can be checked below. For
            // non-string types it is 0.
            int firstStringId = db.ReadTraitDataRecord(plotId, 0, trait.TraitId, SqlDateTime.Null).StringDataId;
            Assert.Equal(text(second, secondText), db.SaveTraitData(key, query, save(second)));
            Assert.Equal(text(second, secondText), db.GetTraitDataString(key, query));
            // Saving a second value for the same key replaces the record instead of adding one.
            Assert.Equal(1, db.GetRecordCountForTraitData());
            // When the first value used a string chain, the overwrite frees it. When the id is 0,
            // the expression is null by itself.
            Assert.Null(firstStringId > 0 ? db.GetStringData(firstStringId) : null);

            Assert.True(db.RemoveTraitData(key, query));
            Assert.Equal(string.Empty, db.GetTraitDataString(key, query));
            // RemoveTraitData returns true only when a record was removed, and reading afterwards
            // yields an empty string rather than null.
            Assert.False(db.RemoveTraitData(key, query));
            db.Disconnect();
        }

        [Theory]
        [InlineData(Identifier.IdentifierType.Int, "42")]
        [InlineData(Identifier.IdentifierType.DateTime, null)]
        [InlineData(Identifier.IdentifierType.String, "Pioneer 33")]
        public void PlotIdentifierDataStringIsWrittenForItsType(Identifier.IdentifierType type, string expected)
        {
            MapDatabase db = NewMap();
            int plotId = AddPlot(db, 1, 1);
            int identifierId = db.AddIdentifierRecord(new Identifier { Name = "Entry", DisplayName = "Entry", Type = type, SortOrder = 3 });
            // The record holds both a number and a date, so the identifier's type alone chooses
            // which value is formatted.
            var data = new IdentifierData { PlotId = plotId, IdentifierId = identifierId, NumericData = 42, DateData = Day };
            if (type == Identifier.IdentifierType.String)
                data.StringDataId = db.AddStringData(expected);
            db.AddIdentifierDataRecord(data);

            var key = new PlotKey(plotId, 0);
            Assert.Equal(expected ?? SystemData.Instance.GetDateTimeString(Day),
                         db.GetPlotIdentifierDataString(key, new IdentifierQuery(At(1, 1), null, identifierId, type)));
            // Identifier 1 has no record on this plot, and the result is an empty string rather
            // than null.
            Assert.Equal(string.Empty, db.GetPlotIdentifierDataString(key, new IdentifierQuery(null, null, 1, type)));
            db.Disconnect();
        }

        [Fact]
        public void TemplatesAndTraitTemplatesAreAddedReadSortedUpdatedAndDeleted()
        {
            MapDatabase db = NewMap();
            var template = new Template { Name = "Spring", Description = "Notes", NextSequenceNumber = 1, CurrentNavigationId = 2, CurrentSubMapId = 3 };
            template.TemplateId = db.AddTemplateRecord(template);
            Assert.Equal(Fields(template), Fields(db.ReadTemplateRecord(template.TemplateId)));
            Assert.Equal(Fields(template), Fields(db.ReadTemplateRecord("Spring")));
            template = new Template { TemplateId = template.TemplateId, Name = "Autumn", Description = "Harvest", NextSequenceNumber = 5,
                                      CurrentNavigationId = 6, CurrentSubMapId = 7, SubPlotNavId = 8 };
            db.UpdateTemplate(template);
            Assert.Equal(Fields(template), Fields(db.ReadTemplateRecord(template.TemplateId)));
            // The call returns the stored number, 5, and saves the next one, 6.
            Assert.Equal(5, db.GetNextTemplateSequenceNumber(template.TemplateId));
            Assert.Equal(6, db.ReadTemplateRecord(template.TemplateId).NextSequenceNumber);

            int id = template.TemplateId;
            int heightId = AddTrait(db, "Height", Trait.TraitType.Int, true);
            int colorId = AddTrait(db, "Color", Trait.TraitType.String, false);
            var height = new TraitTemplates { TemplateId = id, TraitId = heightId, RepId = Day, SortOrder = 2, Editable = true };
            var nextHeight = new TraitTemplates { TemplateId = id, TraitId = heightId, RepId = Day.AddDays(1), SortOrder = 3 };
            // Height is added twice with different RepIds. Color is not repetitive, so it uses
            // SqlDateTime.Null.
            var color = new TraitTemplates { TemplateId = id, TraitId = colorId, RepId = SqlDateTime.Null, SortOrder = 1, Visible = true };
            foreach (TraitTemplates traitTemplate in new[] { height, nextHeight, color })
                db.AddTraitTemplateRecord(traitTemplate);
            Assert.Equal(Fields(height), Fields(db.ReadTraitTemplates(id, heightId, Day)));
            Assert.Equal(Fields(color), Fields(db.ReadTraitTemplates(id, colorId, SqlDateTime.Null)));
            Func<string> inTemplate = () =>
                {
                    var names = new List<string>();
                    // Disposing the result set releases the reader that ReadTraitsInTemplate
                    // opened on the database.
                    using (SqlCeResultSet resultSet = db.ReadTraitsInTemplate(id))
                        while (resultSet.Read())
                        {
                            MapTraitTemplateInfo info = resultSet.ToMapTraitTemplateInfoRecord();
                            names.Add(info.Name + ":" + info.SortOrder);
                        }
                    return string.Join(",", names);
                };
            // The template's traits are returned in SortOrder order, one entry per repetition.
            Assert.Equal("Color:1,Height:2,Height:3", inTemplate());

            color = new TraitTemplates { TemplateId = id, TraitId = colorId, RepId = SqlDateTime.Null, SortOrder = 4, Editable = true };
            db.UpdateTraitTemplate(color);
            Assert.Equal(Fields(color), Fields(db.ReadTraitTemplates(id, colorId, SqlDateTime.Null)));
            // The sort order change targets one repetition only: the Day entry becomes 5 and the
            // next-day entry keeps 3, so the order becomes Height:3, Color:4, Height:5.
            db.UpdateTraitTemplateSortOrder(id, heightId, Day, 5);
            Assert.Equal(5, db.ReadTraitTemplates(id, heightId, Day).SortOrder);
            Assert.Equal(3, db.ReadTraitTemplates(id, heightId, Day.AddDays(1)).SortOrder);
            Assert.Equal("Height:3,Color:4,Height:5", inTemplate());

            db.DeleteTraitTemplate(height);
            Assert.Null(db.ReadTraitTemplates(id, heightId, Day));
            // Deleting one repetition's template row leaves the other repetition of the same trait
            // in place.
            Assert.NotNull(db.ReadTraitTemplates(id, heightId, Day.AddDays(1)));
            db.DeleteTraitTemplate(color);
            Assert.Equal(1, db.GetRecordCountForTraitTemplates());
            db.DeleteTemplate(template);
            Assert.Null(db.ReadTemplateRecord(id));
            // Deleting the template also removes its remaining trait template row, so the count
            // drops from 1 to 0.
            Assert.Equal(0, db.GetRecordCountForTraitTemplates());
            db.Disconnect();
        }
    }
}
