using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;
using ZalvaTro.Reporting.HybridReport;
using ZalvaTro.Reporting.HybridReport.Enums;

namespace ZalvaTro.Reporting.HybridReport.Tests
{
    public class ReportInfoTests
    {
        const string Ns = "http://schemas.microsoft.com/sqlserver/reporting/2016/01/reportdefinition";

        static string Rdl(string body, string ns = " xmlns=\"" + Ns + "\"") =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><Report" + ns +
            " xmlns:rd=\"http://schemas.microsoft.com/SQLServer/reporting/reportdesigner\">" + body + "</Report>";

        const string Sources =
            "<DataSources>" +
            "<DataSource Name=\"Main\"><ConnectionProperties><DataProvider>SQL</DataProvider>" +
            "<ConnectString>Data Source=127.0.0.1;Initial Catalog=Signage</ConnectString>" +
            "<IntegratedSecurity>true</IntegratedSecurity></ConnectionProperties></DataSource>" +
            "<DataSource Name=\"Shared\"><DataSourceReference>Shared</DataSourceReference></DataSource>" +
            "</DataSources>";

        const string DataSets =
            "<DataSets>" +
            "<DataSet Name=\"PlayLog\"><Query><DataSourceName>Main</DataSourceName>" +
            "<QueryParameters><QueryParameter Name=\"@Player\"><Value>=Parameters!Player.Value</Value></QueryParameter>" +
            "<QueryParameter Name=\"@From\"><Value>=Parameters!From.Value</Value></QueryParameter></QueryParameters>" +
            "<CommandType>StoredProcedure</CommandType><CommandText>dbo.GetPlayLog</CommandText></Query></DataSet>" +
            "<DataSet Name=\"Players\"><Query><DataSourceName>Shared</DataSourceName>" +
            "<CommandText>SELECT Id, Name FROM Player</CommandText></Query></DataSet>" +
            "</DataSets>";

        const string Parameters =
            "<ReportParameters>" +
            "<ReportParameter Name=\"Player\"><DataType>String</DataType><Prompt>Player</Prompt>" +
            "<ValidValues><DataSetReference><DataSetName>Players</DataSetName><ValueField>Id</ValueField>" +
            "<LabelField>Name</LabelField></DataSetReference></ValidValues></ReportParameter>" +
            "<ReportParameter Name=\"From\"><DataType>DateTime</DataType>" +
            "<DefaultValue><DataSetReference><DataSetName>Players</DataSetName><ValueField>Id</ValueField>" +
            "</DataSetReference></DefaultValue></ReportParameter>" +
            "<ReportParameter Name=\"Title\"><DataType>String</DataType><DefaultValue><Values><Value>Plays</Value></Values></DefaultValue></ReportParameter>" +
            "</ReportParameters>";

        const string Version =
            "<CustomProperties><CustomProperty><Name>Other</Name><Value>x</Value></CustomProperty>" +
            "<CustomProperty><Name>ZalvaTro_Version</Name><Value>3.2</Value></CustomProperty></CustomProperties>";

        [Fact]
        public void ReadsDataSourcesDataSetsAndParametersFromRdl()
        {
            var report = new ReportInfo("PlayLog", Rdl(Sources + DataSets + Parameters + Version));

            Assert.True(report.Loaded);
            Assert.Equal("3.2", report.Version);

            Assert.Equal(2, report.ReportDataSourceInfoCollection.Count);
            var main = report.ReportDataSourceInfoCollection["main"];
            Assert.Equal("SQL", main.Provider);
            Assert.Equal("Data Source=127.0.0.1;Initial Catalog=Signage", main.ConnectString);
            Assert.Equal("true", main.IntegratedSecurity);
            Assert.Null(report.ReportDataSourceInfoCollection["Shared"].Provider);

            Assert.Equal(2, report.ReportDataSetInfoCollection.Count);
            var playLog = report.ReportDataSetInfoCollection["PLAYLOG"];
            Assert.Equal("dbo.GetPlayLog", playLog.Query);
            Assert.Equal("StoredProcedure", playLog.QueryType);
            Assert.Equal("Main", playLog.DataSourceName);
            Assert.Equal(2, playLog.QueryParameterInfoCollection.Count);
            Assert.Equal("=Parameters!From.Value", playLog.QueryParameterInfoCollection["@from"].ValueExpression);
            var players = report.ReportDataSetInfoCollection["Players"];
            Assert.Null(players.QueryType);
            Assert.Empty(players.QueryParameterInfoCollection);

            var parameters = report.HybridReportParameterInfoCollection;
            Assert.Equal(new[] { "Player", "From", "Title" }, new[] { parameters[0].Name, parameters[1].Name, parameters[2].Name });
            Assert.Equal("Players", parameters["player"].ValidValuesDataSetName);
            Assert.Equal("Name", parameters["Player"].ValidValuesLabelField);
            Assert.Equal("Id", parameters["Player"].ValidValuesValueField);
            Assert.Null(parameters["Player"].DefaultValueDataSetName);
            Assert.Equal("Players", parameters["From"].DefaultValueDataSetName);
            Assert.Null(parameters["From"].DefaultValueLabelField);
            Assert.Null(parameters["Nope"]);

            // Only parameters fed by a data set are query based.
            Assert.Equal(new List<string> { "Player", "From" }, report.QueryBasedReportParameterList);
        }

        [Fact]
        public void MissingOptionalSectionsGiveEmptyResults()
        {
            var report = new ReportInfo("Bare", Rdl("<Body/>"));

            Assert.True(report.Loaded);
            Assert.Null(report.Version);
            Assert.Empty(report.ReportDataSourceInfoCollection);
            Assert.Empty(report.ReportDataSetInfoCollection);
            Assert.Empty(report.HybridReportParameterInfoCollection);
            Assert.Empty(report.QueryBasedReportParameterList);
        }

        public static IEnumerable<object[]> BadDefinitions => new[]
        {
            new object[] { "<Report xmlns=\"" + Ns + "\"><DataSources>", typeof(XmlException) },
            new object[] { Rdl(Sources, ns: ""), typeof(KeyNotFoundException) },
            new object[] { Rdl("<DataSources><DataSource><ConnectString>x</ConnectString></DataSource></DataSources>"), typeof(NullReferenceException) },
            new object[] { Rdl("<DataSets><DataSet Name=\"A\"><Query><DataSourceName>Main</DataSourceName></Query></DataSet></DataSets>"), typeof(NullReferenceException) },
            new object[] { Rdl("<DataSets><DataSet Name=\"A\"><Query><CommandText>x</CommandText></Query></DataSet></DataSets>"), typeof(NullReferenceException) },
            new object[] { Rdl("<DataSets><DataSet Name=\"A\"><Query><DataSourceName>M</DataSourceName><CommandText>x</CommandText>" +
                               "<QueryParameters><QueryParameter Name=\"@p\"/></QueryParameters></Query></DataSet></DataSets>"), typeof(NullReferenceException) },
        };

        [Theory]
        [MemberData(nameof(BadDefinitions))]
        public void BadDefinitionThrowsAndLeavesReportUnloaded(string xml, Type expected)
        {
            var report = new ReportInfo("Bad");

            Assert.Throws(expected, () => report.XmlSource = xml);
            Assert.False(report.Loaded);
        }

        [Fact]
        public void DefinitionCanBeLoadedOnlyOnce()
        {
            var report = new ReportInfo("Once", Rdl(Sources));

            Assert.Throws<ApplicationException>(() => report.XmlSource = Rdl(DataSets));
            Assert.Equal(2, report.ReportDataSourceInfoCollection.Count);
        }

        [Fact]
        public void DefinitionAssignedAgainAfterAFailedLoadIsReadAfresh()
        {
            var report = new ReportInfo("Retry");
            Assert.Throws<NullReferenceException>(() => report.XmlSource =
                Rdl(Version + "<DataSets><DataSet Name=\"A\"><Query><CommandText>x</CommandText></Query></DataSet></DataSets>"));

            report.XmlSource = Rdl(Sources + DataSets + Parameters);

            Assert.True(report.Loaded);
            Assert.Null(report.Version);
            Assert.Equal(2, report.ReportDataSourceInfoCollection.Count);
            Assert.Equal(3, report.HybridReportParameterInfoCollection.Count);
        }

        [Fact]
        public void ViewerParametersAttachToHybridParametersByName()
        {
            var report = new ReportInfo("PlayLog", Rdl(Sources + DataSets + Parameters));
            var viewer = new List<ViewerParameter>
            {
                new ViewerParameter { Name = "PLAYER", Prompt = "Pick a player", DataType = (int)ParameterDataType.String,
                    ValidValues = new List<ViewerValidValue> { new ViewerValidValue { Label = "Lobby", Value = "7" } } },
                new ViewerParameter { Name = "From", Prompt = "Start", DataType = (int)ParameterDataType.DateTime },
            };

            report.UpdateReportParameterInfoCollection(viewer);

            var player = report.HybridReportParameterInfoCollection["Player"];
            Assert.Equal("Pick a player", player.Prompt);
            Assert.Equal(ParameterDataType.String, player.DataType);
            var copied = Assert.Single(player.ValidValues);
            Assert.Equal(("Lobby", "7"), (copied.Label, copied.Value));
            Assert.Equal(ParameterDataType.DateTime, report.HybridReportParameterInfoCollection["From"].DataType);

            // An assigned list wins over the viewer's values; null brings them back.
            player.ValidValues = new List<HybridValidValue>();
            Assert.Empty(player.ValidValues);
            player.ValidValues = null;
            Assert.Single(player.ValidValues);
        }

        public class ViewerParameter
        {
            public string Name { get; set; }
            public string Prompt { get; set; }
            public int DataType { get; set; }
            public List<ViewerValidValue> ValidValues { get; set; }
        }

        public class ViewerValidValue
        {
            public string Label { get; set; }
            public string Value { get; set; }
        }
    }
}
