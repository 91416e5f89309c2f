/*
 * Maps rows read from a SQL Server Compact database into the data-layer objects. Many converters
 * come in pairs: one takes a generic IDataRecord and one is an extension on SqlCeResultSet. Most
 * read columns by ordinal, so they depend on the query selecting columns in exactly the order
 * shown. A few (Map, MasterTemplates, TemplateDetails) read by column name and skip DBNull
 * columns. The two trait-template converters first build a Trait from columns 0 to 9 through
 * ToTraitRecord, then read template columns from ordinal 10 on. A string splitter cuts long text
 * into 200-character StringData pieces, and no method advances the reader or keeps state.
 */
using System.Data;
using Velviza.Frs.Database.Data;
using System;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;

namespace Velviza.Frs.Database
{
   
    public static class ConvertObject
    {
        #region IdentifierData
        /// <summary>
        /// Reads the six identifier-data columns by ordinal from the current row: plot id,
        /// identifier id, sub-plot id, numeric value, date value and string-data id, in that order.
        /// GetDouble and GetDateTime need non-null values, so a row with a NULL numeric or date
        /// column cannot go through this overload.
        /// </summary>
        public static IdentifierData ToIdentifierDataRecord(System.Data.IDataRecord reader)
        {
            IdentifierData data = new IdentifierData
                                       {
                                           PlotId = reader.GetInt32(0),
                                           IdentifierId = reader.GetInt32(1),
                                           SubPlotId = reader.GetInt32(2),
                                           NumericData = reader.GetDouble(3),
                                           DateData = reader.GetDateTime(4),
                                           StringDataId = reader.GetInt32(5)
                                       };
            return data;
        }

        /// <summary>
        /// Uses the same column layout as the IDataRecord overload, but GetSqlDouble and
        /// GetSqlDateTime return SqlDouble and SqlDateTime, which can carry a database NULL instead
        /// of needing a value.
        /// </summary>
        public static IdentifierData ToIdentifierDataRecord(this SqlCeResultSet resultSet)
        {
            IdentifierData data = new IdentifierData
                                      {
                                          PlotId = resultSet.GetInt32(0),
                                          IdentifierId = resultSet.GetInt32(1),
                                          SubPlotId = resultSet.GetInt32(2),
                                          NumericData = resultSet.GetSqlDouble(3),
                                          DateData = resultSet.GetSqlDateTime(4),
                                          StringDataId = resultSet.GetInt32(5)
                                      };

            return data;
        }
        #endregion IdentifierData

        #region Identifier
        /// <summary>
        /// Reads columns 0 to 4 by ordinal. The type column is read with GetInt16 before the cast
        /// to the enum, so it must hold a 16-bit integer.
        /// </summary>
        public static Identifier ToIdentifierRecord(IDataRecord reader)
        {
            // When column 2 is NULL the display name falls back to the name in column 1, so a row
            // with name "Height" and a NULL display name gives DisplayName "Height".
            Identifier iden = new Identifier
                                  {
                                      DatabaseId = reader.GetInt32(0),
                                      Name = reader.GetString(1),
                                      DisplayName = reader.IsDBNull(2) ? reader.GetString(1) : reader.GetString(2),
                                      Type = (Identifier.IdentifierType) reader.GetInt16(3),
                                      SortOrder = reader.GetInt32(4)
                                  };

            return iden;
        }

        /// <summary>
        /// Extension twin of the IDataRecord overload, with the same ordinals and the same fallback
        /// of DisplayName to Name when column 2 is NULL.
        /// </summary>
        public static Identifier ToIdentifierRecord(this SqlCeResultSet resultSet)
        {
            Identifier iden = new Identifier
                                  {
                                      DatabaseId = resultSet.GetInt32(0),
                                      Name = resultSet.GetString(1),

                                      DisplayName = resultSet.IsDBNull(2) ? resultSet.GetString(1) : resultSet.GetString(2),
                                      Type = (Identifier.IdentifierType) resultSet.GetInt16(3),
                                      SortOrder = resultSet.GetInt32(4)
                                  };

            return iden;
        }
        #endregion Identifier

        #region MapInfo
        /// <summary>
        /// Reads name, creation date, description and path at ordinals 0 to 3. Description and path
        /// are read with GetString directly, so a NULL there is not turned into an empty string the
        /// way ToMapRecord does it.
        /// </summary>
        public static MapInfo ToMapInfoRecord(this SqlCeResultSet resultSet)
        {
            var  mapInfo = new MapInfo
                                  {
                                      Name = resultSet.GetString(0),
                                      CreationDate = resultSet.GetSqlDateTime(1),
                                      Description = resultSet.GetString(2),
                                      Path = resultSet.GetString(3)
                                  };
           
            return mapInfo;
        }
        #endregion MapInfo

        #region Map
        /// <summary>
        /// Converts sqlCE data record into map record
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>Map infomation record</returns>
        public static Map ToMapRecord(this IDataRecord reader)
        {
            // Unlike the ordinal readers, this method looks up every column by name. The column
            // order of the query does not matter, but each name used here must be present in the
            // result. A DBNull column is skipped and the property keeps whatever the new Map
            // already holds. The exceptions are Description, ActivationCode and
            // RegistrationNumber, which are set to an empty string instead.
            Map map = new Map();
            // colData is reused for each column in turn and is always compared with DBNull.Value
            // first, so Convert never sees a database null.
            object colData = reader["Name"];
            if (colData != DBNull.Value)
            {
                map.Name = Convert.ToString(colData);
            }

            colData = reader["Description"];
            if (colData != DBNull.Value)
            {
                map.Description = Convert.ToString(colData);
            }
            else
            {
                map.Description = string.Empty;
            }

            colData = reader["Type"];
            if (colData != DBNull.Value)
            {
                // The Type value is narrowed with Convert.ToInt16 before the enum cast, and a
                // stored value outside the Int16 range makes Convert throw OverflowException.
                map.Type = ((Map.MapType)Convert.ToInt16(colData));
            }

            colData = reader["RowsWide"];
            if (colData != DBNull.Value)
            {
                // Rows wide and ranges deep are written into map.MapSize as it exists on the new
                // Map; no new MapSize is assigned here.
                map.MapSize.RowsWide = (Convert.ToInt32(colData));
            }
            colData = reader["RangesDeep"];
            if (colData != DBNull.Value)
            {
                map.MapSize.RangesDeep = (Convert.ToInt32(colData));
            }

            colData = reader["RowIncrement"];
            if (colData != DBNull.Value)
            {
                map.RowIncrement = Convert.ToInt32(colData);
            }
            
            colData = reader["RangeIncrement"];
            if (colData != DBNull.Value)
            {
                map.RangeIncrement = Convert.ToInt32(colData);
            }
            
            // Start range and start row default to 0 when NULL, and the start position is built
            // only after both have been read. A row with StartRange 3 and StartRow NULL gives
            // PlotPosition(3, 0).
            int range = 0;
            colData = reader["StartRange"];
            if (colData != DBNull.Value)
            {
                range = Convert.ToInt32(colData);
            }
            
            int row = 0;
            colData = reader["StartRow"];
            if (colData != DBNull.Value)
            {
                row = Convert.ToInt32(colData);
            }
                
            map.StartPlotPosition = new PlotPosition(range, row);
           
            colData = reader["PlotsPerRep"];
            if (colData != DBNull.Value)
            {
                map.PlotsPerRep = Convert.ToInt32(colData);
            }
            
            // The StartingStdPlotId column feeds the StartingPlotIdentifier property. Because the
            // names differ, renaming either side means changing this line.
            colData = reader["StartingStdPlotId"];
            if (colData != DBNull.Value)
            {
                map.StartingPlotIdentifier = Convert.ToInt32(colData);
            }
            
            colData = reader["RepIncrement"];
            if (colData != DBNull.Value)
            {
                map.RepIncrement = Convert.ToInt32(colData);
            }
            
            colData = reader["PlotIncrement"];
            if (colData != DBNull.Value)
            {
                map.PlotIncrement = Convert.ToInt32(colData);
            }
            
            colData = reader["LayoutPattern"];
            if (colData != DBNull.Value)
            {
                // LayoutPattern and PatternDirection are stored as integers and cast straight to
                // their enums, and an enum cast does not check that the value is a defined member.
                map.MapLayoutPattern = (Map.LayoutPattern)(Convert.ToInt32(colData));//Int32
            }
            
            colData = reader["PatternDirection"];
            if (colData != DBNull.Value)
            {
                map.MapPatternDirection = (Map.PatternDirection)(Convert.ToInt32(colData));
            }
            
            colData = reader["PlotWidth"];
            if (colData != DBNull.Value)
            {
                map.PlotWidth = Convert.ToDouble(colData);
            }
            
            colData = reader["PlotDepth"];
            if (colData != DBNull.Value)
            {
                map.PlotDepth = Convert.ToDouble(colData);
            }
            
            colData = reader["BaseLeftLatitude"];
            if (colData != DBNull.Value)
            {
                map.BaseLeftLatitude = Convert.ToDouble(colData);
            }
            
            colData = reader["BaseLeftLongitude"];
            if (colData != DBNull.Value)
            {
                map.BaseLeftLongitude = Convert.ToDouble(colData);
            }
           
            colData = reader["BaseRightLatitude"];
            if (colData != DBNull.Value)
            {
                map.BaseRightLatitude = Convert.ToDouble(colData);
            }
            
            colData = reader["BaseRightLongitude"];
            if (colData != DBNull.Value)
            {
               map.BaseRightLongitude = Convert.ToDouble(colData);
            }
           
            colData = reader["AlleyDepth"];
            if (colData != DBNull.Value)
            {
                map.AlleyDepth = Convert.ToDouble(colData);
            }
          
            colData = reader["ActivationCode"];
            if (colData != DBNull.Value)
            {
               // Activation code and registration number become an empty string rather than null
               // when the column is NULL, so readers of the Map never get null for them.
               map.ActivationCode = Convert.ToString(colData);//string 
            }
            else
            {
               map.ActivationCode = string.Empty; 
            }
           
            colData = reader["RegistrationNumber"];
            if (colData != DBNull.Value)
            {
               map.RegistrationNumber = Convert.ToString(colData);
            }
            else
            {
                map.RegistrationNumber = string.Empty;
            }

            return map;
        }
        #endregion

        #region MapTraitTemplateInfo
        /// <summary>
        /// Builds the trait from columns 0 to 9 with ToTraitRecord, then reads the template part of
        /// the same row from ordinals 10 to 14. The query must therefore select the ten trait
        /// columns first, followed by template id, rep id, sort order, visible and editable.
        /// </summary>
        public static MapTraitTemplateInfo ToMapTraitTemplateInfoRecord(this SqlCeResultSet resultSet)
        {
            var trait = ToTraitRecord(resultSet);

            var templateTrait = new TraitTemplates();
            // The template link takes its trait id from the trait already read at column 0, not
            // from a separate column.
            templateTrait.TraitId = trait.TraitId;
            templateTrait.TemplateId = resultSet.GetInt32(10);
            // RepId is read with GetSqlDateTime, so a NULL rep date in column 11 is carried as a
            // null SqlDateTime instead of failing.
            templateTrait.RepId = resultSet.GetSqlDateTime(11);
            templateTrait.SortOrder = resultSet.GetInt32(12);
            templateTrait.Visible = resultSet.GetBoolean(13);
            templateTrait.Editable = resultSet.GetBoolean(14);

            var mapTraitTemplateInfo = new MapTraitTemplateInfo(templateTrait, trait);
            return mapTraitTemplateInfo;
        }
        #endregion MapTraitTemplateInfo

        #region MasterTemplates
        /// <summary>
        /// Reads by column name with DBNull checks. A NULL TemplateId or Name leaves the value
        /// MasterTemplates was created with, while a NULL Description becomes an empty string.
        /// </summary>
        public static MasterTemplates ToMasterTemplateRecord(this IDataRecord reader)
        {
            MasterTemplates template = new MasterTemplates();
            object colData = reader["TemplateId"];
            if (colData != DBNull.Value)
            {
                template.TemplateId = Convert.ToInt32(colData);
            }
            

            colData = reader["Name"];
            if (colData != DBNull.Value)
            {
                template.Name = Convert.ToString(colData);
            }
            

            colData = reader["Description"];
            if (colData != DBNull.Value)
            {
                template.Description = Convert.ToString(colData);
            }
            else
            {
                template.Description = string.Empty;
            }
            return template;
        }
        #endregion MasterTemplates

        #region NavigationData
        /// <summary>
        /// Reads ten navigation columns by ordinal. The pattern type and all four direction columns
        /// are read with GetInt16 and cast to their enums, so those columns must hold 16-bit
        /// integers. Current directions sit at 3 and 4 and starting directions at 8 and 9, with the
        /// plot ids between them.
        /// </summary>
        public static NavigationData ToNavigationDataRecord(IDataRecord reader)
        {
            NavigationData data = new NavigationData
                                      {
                                          NavigationId = reader.GetInt32(0),
                                          Type = (NavigationPattern) reader.GetInt16(1),
                                          NumberOfObservors = reader.GetInt32(2),
                                          CurrentPrimaryDirection = (Direction) reader.GetInt16(3),
                                          CurrentSecondaryDirection = (Direction) reader.GetInt16(4),
                                          CurrentPlotId = reader.GetInt32(5),
                                          StartingPlotId = reader.GetInt32(6),
                                          CurrentPrimaryObserverPlotId = reader.GetInt32(7),
                                          StartingPrimaryDirection = (Direction) reader.GetInt16(8),
                                          StartingSecondaryDirection = (Direction) reader.GetInt16(9),
                                      };

            return data;
        }

        /// <summary>
        /// Extension twin with the identical ordinal layout, so a change to the query's column
        /// order means changing both overloads.
        /// </summary>
        public static NavigationData ToNavigationDataRecord(this SqlCeResultSet resultSet)
        {
            NavigationData data = new NavigationData
                                      {
                                          NavigationId = resultSet.GetInt32(0),
                                          Type = (NavigationPattern) resultSet.GetInt16(1),
                                          NumberOfObservors = resultSet.GetInt32(2),
                                          CurrentPrimaryDirection = (Direction) resultSet.GetInt16(3),
                                          CurrentSecondaryDirection = (Direction) resultSet.GetInt16(4),
                                          CurrentPlotId = resultSet.GetInt32(5),
                                          StartingPlotId = resultSet.GetInt32(6),
                                          CurrentPrimaryObserverPlotId = resultSet.GetInt32(7),
                                          StartingPrimaryDirection = (Direction) resultSet.GetInt16(8),
                                          StartingSecondaryDirection = (Direction) resultSet.GetInt16(9),
                                      };

            return data;
        }
        #endregion NavigationData

        #region Plot
        /// <summary>
        /// Reads the plot id, logical position (columns 1 and 2), display position (3 and 4),
        /// standard plot id, status and sub-plot info id by ordinal. Columns 8 and 9 hold latitude
        /// and longitude, read as double and narrowed to float, so digits beyond float's roughly
        /// seven significant digits are dropped.
        /// </summary>
        public static Plot ToPlotRecord(IDataRecord reader)
        {
            Plot plot = new Plot
                            {
                                PlotId = reader.GetInt32(0),
                                PlotPosition = new PlotPosition(reader.GetInt32(1), reader.GetInt32(2)),

                                DisplayPlotPosition = new PlotPosition(reader.GetInt32(3), reader.GetInt32(4)),

                                StandardPlotId = reader.GetInt32(5),
                                PlotStatus = (Plot.Status) reader.GetInt16(6),
                                SubPlotInfoId = reader.GetInt32(7),
                                Latitude = (float)reader.GetDouble(8),
                                Longitude = (float)reader.GetDouble(9)

                            };
                            
            return plot;
        }

        /// <summary>
        /// Reads the same first eight columns as the IDataRecord overload but does not read columns
        /// 8 and 9, so Latitude and Longitude keep the values a new Plot starts with.
        /// </summary>
        public static Plot ToPlotRecord(this SqlCeResultSet resultSet)
        {
            Plot plot = new Plot
            {
                PlotId = resultSet.GetInt32(0),
                PlotPosition = new PlotPosition(resultSet.GetInt32(1), resultSet.GetInt32(2)),

                DisplayPlotPosition = new PlotPosition(resultSet.GetInt32(3), resultSet.GetInt32(4)),

                StandardPlotId = resultSet.GetInt32(5),
                PlotStatus = (Plot.Status)resultSet.GetInt16(6),
                SubPlotInfoId = resultSet.GetInt32(7),
            };

            return plot;
        }
        #endregion Plot

        #region StringData
        /// <summary>
        /// Reads one chunk row by ordinal: id at 0, text at 1 and NextStringDataId at 2. All three
        /// must be non-null for these getters.
        /// </summary>
        public static StringData ToStringDataRecord(IDataRecord reader)
        {
            StringData data = new StringData
                                  {
                                      StringDataId = reader.GetInt32(0),
                                      Data = reader.GetString(1),
                                      NextStringDataId = reader.GetInt32(2)
                                  };

            return data;
        }

        /// <summary>
        /// Extension twin with the same three ordinals.
        /// </summary>
        public static StringData ToStringDataRecord(this SqlCeResultSet resultSet)
        {
            StringData data = new StringData
                                  {
                                      StringDataId = resultSet.GetInt32(0),
                                      Data = resultSet.GetString(1),
                                      NextStringDataId = resultSet.GetInt32(2)
                                  };

            return data;
        }

        /// <summary>
        /// Splits text into pieces of at most 200 characters, rounding the piece count up. For a
        /// 450-character string, 450 / 200 gives 2 with remainder 50, so three pieces are made with
        /// 200, 200 and 50 characters. Only Data is set on each piece. A string of up to 200
        /// characters, including an empty one, comes back as a single piece holding the whole
        /// string. A null string throws when Length is read.
        /// </summary>
        public static StringData[] ToStringDataRecord(this string data)
        {
            int numberOfParts;
            // A string of exactly 200 characters gives 1 with no remainder, so it takes the
            // single-piece branch like a shorter string.
            if (data.Length >= 200)
            {
                numberOfParts = data.Length/200;

                if(data.Length%200 !=  0)
                    numberOfParts++;
            }
            else
            {
                numberOfParts = 1;
            }
            var parts = new StringData[numberOfParts];
            
            if(numberOfParts > 1)
            {
                int currentSubstringStart=0;
                // Inside this branch the piece count is always above one, so the first piece is
                // always 200 characters long.
                int currentSubstringLength = numberOfParts > 1 ? 200 : data.Length;

                for (int i = 0; i < numberOfParts; ++i)
                {
                    parts[i] = new StringData { Data = data.Substring(currentSubstringStart, currentSubstringLength) };
                    // After each piece the start moves past it, and the next length is the smaller
                    // of 200 and what remains. For 450 characters the starts are 0, 200 and 400
                    // and the last length is 50. Because the count was rounded up, the remaining
                    // length only reaches zero after the last piece has been taken.
                    currentSubstringStart += currentSubstringLength;
                    int currentLength = data.Length - currentSubstringStart;
                    currentSubstringLength = currentLength > 200 ? 200 : currentLength;
                } 
            }
            else
            {
                parts[0] = new StringData { Data = data };
            }
            return parts;
        }
        #endregion StringData

        #region SubMap
        /// <summary>
        /// Reads the sub-map id, current navigation id, type, start position (columns 3 and 4), end
        /// position (5 and 6) and name by ordinal. The type column is read with GetInt16.
        /// </summary>
        public static SubMap ToSubMapRecord(IDataRecord reader)
        {
            SubMap info = new SubMap
                              {
                                  DatabaseId = reader.GetInt32(0),
                                  CurrentNavigationId = reader.GetInt32(1),
                                  Type = (SubMap.MapType) reader.GetInt16(2),
                                  StartPlotPosition = new PlotPosition(reader.GetInt32(3), reader.GetInt32(4)),
                                  EndPlotPosition = new PlotPosition(reader.GetInt32(5), reader.GetInt32(6)),
                                  Name = reader.GetString(7)
                              };

            return info;
        }

        /// <summary>
        /// Extension twin with the same eight-column layout.
        /// </summary>
        public static SubMap ToSubMapRecord(this SqlCeResultSet resultSet)
        {
            SubMap subMap = new SubMap
            {
                DatabaseId = resultSet.GetInt32(0),
                CurrentNavigationId = resultSet.GetInt32(1),
                Type = (SubMap.MapType) resultSet.GetInt16(2),
                StartPlotPosition = new PlotPosition(resultSet.GetInt32(3), resultSet.GetInt32(4)),
                EndPlotPosition = new PlotPosition(resultSet.GetInt32(5), resultSet.GetInt32(6)),
                Name = resultSet.GetString(7)
            };
            return subMap;
        }
        #endregion SubMap

        #region SubPlotInfo
        /// <summary>
        /// Reads the sub-plot layout settings by ordinal. MapSize gets column 2 as its first
        /// argument and column 1 as its second, so this argument order is the reverse of the column
        /// order and must be kept in step with the query.
        /// </summary>
        public static SubPlotInfo ToSubPlotInfoRecord(this SqlCeResultSet resultSet)
        {
            SubPlotInfo info = new SubPlotInfo
                                   {
                                       SubPlotInfoId = resultSet.GetInt32(0),
                                       MapSize = new MapSize(resultSet.GetInt32(2), resultSet.GetInt32(1)),
                                       RowIncrement = resultSet.GetInt32(3),
                                       RangeIncrement = resultSet.GetInt32(4),
                                       StartPlotPosition = new PlotPosition(resultSet.GetInt32(5), resultSet.GetInt32(6)),
                                       CurrentTemplateId = resultSet.GetInt32(7)
                                   };

            return info;
        }
        #endregion SubPlotInfo

        #region SubPlot
        /// <summary>
        /// Reads the sub-plot id, its position (columns 1 and 2), the owning plot id, the status
        /// and the display position (5 and 6). The status reuses the Plot.Status enum.
        /// </summary>
        public static SubPlot ToSubPlotRecord(IDataRecord reader)
        {
            SubPlot subPlot = new SubPlot
                                  {
                                      SubPlotId = reader.GetInt32(0),
                                      SubPlotPosition = new PlotPosition(reader.GetInt32(1), reader.GetInt32(2)),
                                      PlotId = reader.GetInt32(3),
                                      PlotStatus = (Plot.Status) reader.GetInt16(4),
                                      DisplayPlotPosition = new PlotPosition(reader.GetInt32(5), reader.GetInt32(6))
                                  };

            return subPlot;
        }

        /// <summary>
        /// Extension twin with the same seven columns.
        /// </summary>
        public static SubPlot ToSubPlotRecord(this SqlCeResultSet resultSet)
        {
            SubPlot subPlot = new SubPlot
            {
                SubPlotId = resultSet.GetInt32(0),
                SubPlotPosition = new PlotPosition(resultSet.GetInt32(1), resultSet.GetInt32(2)),
                PlotId = resultSet.GetInt32(3),
                PlotStatus = (Plot.Status)resultSet.GetInt16(4),
                DisplayPlotPosition = new PlotPosition(resultSet.GetInt32(5), resultSet.GetInt32(6))
            };

            return subPlot;
        }
        #endregion

        #region SystemTraitTemplateInfo
        /// <summary>
        /// Like ToMapTraitTemplateInfoRecord, this takes the trait from columns 0 to 9 first, then
        /// reads the template id at 10 and the sort order at 12. Column 11 is not read, but the
        /// result set must still keep these positions. This is not an extension method, so the
        /// result set is passed as a plain argument.
        /// </summary>
        public static SystemTraitTemplateInfo ToSystemTraitTemplateInfo(SqlCeResultSet resultSet)
        {
            var trait = ToTraitRecord(resultSet);

            var templateTrait = new TemplateDetails();
            templateTrait.TemplateId = resultSet.GetInt32(10);
            // The trait id is read again straight from column 0 rather than taken from the trait
            // object, so both hold the same value.
            templateTrait.TraitId = resultSet.GetInt32(0);
            templateTrait.SortOrder = resultSet.GetInt32(12);

            var systemTraitTemplateInfo = new SystemTraitTemplateInfo(templateTrait, trait);
            return systemTraitTemplateInfo;
        }
        #endregion SystemTrateTemplateInfo

        #region TemplateDetails
        /// <summary>
        /// Reads template id, trait id and sort order by column name. Any NULL column leaves the
        /// value TemplateDetails was created with.
        /// </summary>
        public static TemplateDetails ToTemplateDetailRecord(IDataRecord reader)
        {
            TemplateDetails master = new TemplateDetails();
            object colData = reader["TemplateId"];
            if (colData != DBNull.Value)
            {
                master.TemplateId = Convert.ToInt32(colData);
            }
            

            colData = reader["TraitId"];
            if (colData != DBNull.Value)
            {
                master.TraitId = Convert.ToInt32(colData);
            }
            

            colData = reader["SortOrder"];
            if (colData != DBNull.Value)
            {
                master.SortOrder = Convert.ToInt32(colData);
            }
            


            return master;
        }
        #endregion TemplateDetails

        #region Template
        /// <summary>
        /// Reads the template columns by ordinal. Only column 6 is checked for NULL, and a NULL
        /// there gives SubPlotNavId 0. Name and description use GetString directly, so they must be
        /// non-null.
        /// </summary>
        public static Template ToTemplateRecord(IDataRecord reader)
        {
            Template nextTemplate = new Template
                                        {
                                            TemplateId = reader.GetInt32(0),
                                            Name = reader.GetString(1),
                                            Description = reader.GetString(2),
                                            NextSequenceNumber = reader.GetInt32(3),
                                            CurrentNavigationId = reader.GetInt32(4),
                                            CurrentSubMapId = reader.GetInt32(5),
                                            SubPlotNavId = (reader.IsDBNull(6)) ? 0 : reader.GetInt32(6)
                                        };
            
            return nextTemplate;
        }

        /// <summary>
        /// Extension twin with the same ordinals and the same 0 fallback for column 6.
        /// </summary>
        public static Template ToTemplateRecord(this SqlCeResultSet resultSet)
        {
            Template nextTemplate = new Template
            {
                TemplateId = resultSet.GetInt32(0),
                Name = resultSet.GetString(1),
                Description = resultSet.GetString(2),
                NextSequenceNumber = resultSet.GetInt32(3),
                CurrentNavigationId = resultSet.GetInt32(4),
                CurrentSubMapId = resultSet.GetInt32(5),
                SubPlotNavId = (resultSet.IsDBNull(6)) ? 0 : resultSet.GetInt32(6)
            };

            return nextTemplate;
        }
        #endregion

        #region TraitData
        /// <summary>
        /// Reads ten trait-data columns by ordinal with no sequence number, so the numeric, date
        /// and string-data values sit at 7, 8 and 9. The non-Sql getters need RepId and those
        /// values to be non-null.
        /// </summary>
        public static TraitData ToTraitDataRecord(IDataRecord reader)
        {
            TraitData data = new TraitData
                                 {
                                     TraitDataId = reader.GetInt32(0),
                                     PlotId = reader.GetInt32(1),
                                     TraitId = reader.GetInt32(2),
                                     RepId = reader.GetDateTime(3),
                                     SubPlotId = reader.GetInt32(4),
                                     Type = (Trait.TraitType) reader.GetInt16(5),
                                     Exported = reader.GetBoolean(6),
                                     NumericData = reader.GetDouble(7),
                                     DateData = reader.GetDateTime(8),
                                     StringDataId = reader.GetInt32(9),
                                 };

            return data;
        }

        /// <summary>
        /// This layout differs from the IDataRecord overload. SequenceNumber is read at ordinal 7,
        /// which moves numeric data, date data and the string-data id to 8, 9 and 10, so queries
        /// feeding the two overloads need different column lists. RepId and the numeric and date
        /// values use the Sql getters and can hold NULL.
        /// </summary>
        public static TraitData ToTraitDataRecord(this SqlCeResultSet resultSet)
        {
            TraitData data = new TraitData
                                 {
                                     TraitDataId = resultSet.GetInt32(0),
                                     PlotId = resultSet.GetInt32(1),
                                     TraitId = resultSet.GetInt32(2),
                                     RepId = resultSet.GetSqlDateTime(3),
                                     SubPlotId = resultSet.GetInt32(4),
                                     Type = (Trait.TraitType) resultSet.GetInt16(5),
                                     Exported = resultSet.GetBoolean(6),
                                     SequenceNumber = resultSet.GetInt32(7),
                                     NumericData = resultSet.GetSqlDouble(8),
                                     DateData = resultSet.GetSqlDateTime(9),
                                     StringDataId = resultSet.GetInt32(10),
                                 };

            return data;
        }
        #endregion TraitData

        #region Trait
        /// <summary>
        /// Reads the ten trait columns by ordinal. A NULL default value at column 8 becomes an
        /// empty string, and the default is then converted to match the trait type.
        /// </summary>
        public static Trait ToTraitRecord(IDataRecord reader)
        {
            Trait trait = new Trait
                              {
                                  TraitId = reader.GetInt32(0),
                                  Name = reader.GetString(1),
                                  Description = reader.GetString(2),
                                  Type = (Trait.TraitType) reader.GetInt16(3),
                                  Length = reader.GetInt16(4),
                                  Precision = reader.GetInt16(5),
                                  Repetitive = reader.GetBoolean(6),
                                  DataSource = (Trait.TraitDataSource) reader.GetInt16(7),
                                  DefaultValue = reader[8] == DBNull.Value ? string.Empty : reader.GetString(8),
                                  SystemTrait  = reader.GetBoolean(9)
                              };

            //Cast the default value to the proper data type
            switch(trait.Type)
            {
                    // For an Int trait a non-empty default such as "12" becomes the integer 12.
                    // Text that is not a whole number makes Convert.ToInt32 throw FormatException.
                    case Trait.TraitType.Int:
                    if (!string.IsNullOrEmpty((string)trait.DefaultValue))
                    {
                        trait.DefaultValue = Convert.ToInt32(trait.DefaultValue);
                    }
                    break;
                case Trait.TraitType.Double:
                    if (!string.IsNullOrEmpty(trait.DefaultValue.ToString()))
                    {
                        trait.DefaultValue = (float)Convert.ToDouble(trait.DefaultValue);
                    }
                    break;

            }


            return trait;
        }

        /// <summary>
        /// Same layout and default-value conversion as the IDataRecord overload, except that a NULL
        /// description at column 2 becomes an empty string here instead of being read with
        /// GetString.
        /// </summary>
        public static Trait ToTraitRecord(this SqlCeResultSet resultSet)
        {
            Trait trait = new Trait
            {
                TraitId = resultSet.GetInt32(0),
                Name = resultSet.GetString(1),
                Description = resultSet.IsDBNull(2) ? string.Empty : resultSet.GetSqlString(2).ToString(),
                Type = (Trait.TraitType) resultSet.GetInt16(3),
                Length = resultSet.GetInt16(4),
                Precision = resultSet.GetInt16(5),
                Repetitive = resultSet.GetBoolean(6),
                DataSource = (Trait.TraitDataSource) resultSet.GetInt16(7),
                DefaultValue = resultSet[8] == DBNull.Value ? string.Empty : resultSet.GetString(8),
                SystemTrait = resultSet.GetBoolean(9)
            };

            //Cast the default value to the proper data type
            switch (trait.Type)
            {
                // Mirrors the Int case of the IDataRecord overload: non-empty text becomes an int,
                // and an empty string stays as it is.
                case Trait.TraitType.Int:
                    if (!string.IsNullOrEmpty((string)trait.DefaultValue))
                    {
                        trait.DefaultValue = Convert.ToInt32(trait.DefaultValue);
                    }
                    break;
                // Mirrors the Double case of the IDataRecord overload, producing a float from the
                // stored text.
                case Trait.TraitType.Double:
                    if (!string.IsNullOrEmpty(trait.DefaultValue.ToString()))
                    {
                        trait.DefaultValue = (float)Convert.ToDouble(trait.DefaultValue);
                    }
                    break;

            }


            return trait;
        }
        #endregion TraitRecord

        #region TraitTemplates
        /// <summary>
        /// Reads the trait-template link by ordinal: trait id, template id, rep date, sort order,
        /// and the visible and editable flags. GetDateTime needs the rep date to be non-null.
        /// </summary>
        public static TraitTemplates ToTraitTemplateRecord(IDataRecord reader)
        {
            TraitTemplates traitTemplates = new TraitTemplates
                                                {
                                                    TraitId = reader.GetInt32(0),
                                                    TemplateId = reader.GetInt32(1),
                                                    RepId = reader.GetDateTime(2),
                                                    SortOrder = reader.GetInt32(3),
                                                    Visible = reader.GetBoolean(4),
                                                    Editable = reader.GetBoolean(5)
                                                };

            return traitTemplates;
        }

        /// <summary>
        /// Reads the same six columns, but the rep date goes through GetSqlDateTime, so a NULL is
        /// kept as a null SqlDateTime.
        /// </summary>
        public static TraitTemplates ToTraitTemplateRecord(this SqlCeResultSet resultSet)
        {
            TraitTemplates traitTemplates = new TraitTemplates
            {
                TraitId = resultSet.GetInt32(0),
                TemplateId = resultSet.GetInt32(1),
                RepId = resultSet.GetSqlDateTime(2),
                SortOrder = resultSet.GetInt32(3),
                Visible = resultSet.GetBoolean(4),
                Editable = resultSet.GetBoolean(5)
            };

            return traitTemplates;
        }
        #endregion TraitTemplates
    }
}
