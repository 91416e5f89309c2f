/*
 * Reads a trait list from a delimited text file, validates every record and replaces the
 * database's master traits with the result. Import works out the layout from the first line and
 * collects the non-blank, trimmed lines with their file line numbers. It then hands each line to
 * the parser for that layout, which returns a Trait or throws TraitImportException naming the
 * line. The list separator, decimal separator and negative sign all come from InputCultureInfo, so
 * a file must match the culture it is read with. Every line is parsed and checked for duplicate
 * names before the database is touched; only then are the existing master traits and templates
 * deleted and the new traits added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Velviza.FRS.Logger;

namespace Velviza.Frs.Database.DataImport
{
	public class TraitImporter
	{
		#region private class TraitLine

		/// <summary>
		/// Keeps a trimmed record together with its position in the file, so error messages can
		/// quote the right line even after blank lines were skipped.
		/// </summary>
		private class TraitLine
		{
			#region public properties

			public TraitLine(int lineNumber, string traitString)
			{
				LineNumber = lineNumber;
				TraitString = traitString;
			}

			public int LineNumber { get; private set; }

			public string TraitString { get; private set; }

			#endregion
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Uses the current UI culture for separators and number parsing when no culture is given;
		/// a file written with another list separator will not split into the expected fields.
		/// </summary>
		public TraitImporter(string inputFilePath)
		{
			InputFilePath = inputFilePath;
			InputCultureInfo = CultureInfo.CurrentUICulture;
		}

		public TraitImporter(string inputFilePath, CultureInfo inputCultureInfo)
		{
			InputFilePath = inputFilePath;
			InputCultureInfo = inputCultureInfo;
		}

		#endregion

		#region public properties

		public string InputFilePath { get; set; }

		/// <summary>
		/// Settable after construction; Import checks it for null, along with InputFilePath, each
		/// time it runs.
		/// </summary>
		public CultureInfo InputCultureInfo { get; set; }

		#endregion

		#region public methods

		/// <summary>
		/// Only Orginal21 and New30Format can be imported; GetFileFormat returns UnknownFormat for
		/// anything else.
		/// </summary>
		private enum CsvFileFormat { UnknownFormat = 0, Orginal21 = 2, New30Format = 3 }

		/// <summary>
		/// Imports traits from a standard 2.1 or 3.0 .csv file.
		/// </summary>
		/// <param name="systemDatabase">The system database where the trait records are to saved.</param>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the input culture info or input file path is not set.
		/// </exception>
		/// <exception cref="BadFileTypeException">
		/// Thrown if the trait file is not of the 2.1 or 3.0 .csv file format.
		/// </exception>
		public void Import(SystemDatabase systemDatabase)
		{
			if (String.IsNullOrEmpty(InputFilePath)) { throw new InvalidOperationException("The input trait list file path cannot be null."); }

			if (InputCultureInfo == null) { throw new InvalidOperationException("The input culture info cannot be null"); }

			CsvFileFormat csvFileFormat;

			var traitLines = new List<TraitLine>();

			// The file is opened read-only and shared for reading, and it is closed before any
			// parsing or database work begins.
			using (var fs = new FileStream(InputFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (var sr = new StreamReader(fs))
				{
					var line = sr.ReadLine();
					// The first line decides the layout; in the 2.1 layout that same line is also
					// the first trait record and is kept for the loop below.
					csvFileFormat = GetFileFormat(line);
					if (csvFileFormat != CsvFileFormat.Orginal21 && csvFileFormat != CsvFileFormat.New30Format)
					{
						throw new BadFileTypeException("The selected input file is not an importable trait list.");
					}

					int lineNumber;
					if (csvFileFormat == CsvFileFormat.New30Format)
					{
						sr.ReadLine();
						lineNumber = 3;
						line = sr.ReadLine();
					}
					else
					{
						// In the 2.1 layout counting starts at 1 because the first line is itself
						// a record.
						lineNumber = 1;
					}

					while (line != null)
					{
						// Blank or whitespace-only lines are dropped, but lineNumber still
						// advances for them so later error messages match the file.
						line = line.Trim();
						if (!String.IsNullOrEmpty(line))
						{
							var traitLine = new TraitLine(lineNumber, line);
							traitLines.Add(traitLine);
						}
						line = sr.ReadLine();
						lineNumber++;
					}
				}
			}

			// Every record is parsed here before the database is changed, so a bad line or a
			// duplicate name stops the import with the existing traits untouched.
			var traits = new List<Frs.Database.Data.Trait>();

			foreach (TraitLine traitLine in traitLines)
			{
				Frs.Database.Data.Trait trait = csvFileFormat == CsvFileFormat.Orginal21 ? Get21TraitFromLine(traitLine) : GetTraitFromLine(traitLine);
				// Names are compared with case-sensitive equality, so "Height" and "height" both
				// pass; the first repeated name stops the import.
				if (traits.FindIndex(t => t.Name == trait.Name) != -1)
				{
					// Multiple traits with same name not allowed in FRS
					throw new TraitImportException(
						String.Format("Error on line {0}: A trait with the specified name already exists.", traitLine.LineNumber));
				}
				traits.Add(trait);
			}

			//Clear existing traits
			var masterTraits = systemDatabase.GetMasterTraitRecordsAsList();
			// Existing master traits and templates are removed even when the file held no records;
			// a 3.0 file with only its two leading lines leaves no traits at all.
			masterTraits.ForEach(m => systemDatabase.DeleteMasterTraitsRecord(m.TraitId));

			//Clear existing templates
			var masterTemplates = systemDatabase.GetMasterTemplateRecordsAsList();
			masterTemplates.ForEach(m => systemDatabase.DeleteMasterTemplatesRecord(m.TemplateId));

			foreach (Frs.Database.Data.Trait trait in traits)
			{
			    // Traits are added in file order.
			    systemDatabase.AddTraitRecord(trait);
            }
            
        }
		#endregion

		#region private methods

		/// <summary>
		/// Parses a 2.1 record of exactly seven fields in the order name, description, type,
		/// length, default value, data source, repetitive. Precision is not part of this layout and
		/// is fixed at 1, or 0 for dates.
		/// </summary>
		private Frs.Database.Data.Trait Get21TraitFromLine(TraitLine traitLine)
		{
			// Fields are split on the first character of the culture's list separator, for example
			// ',' for en-US.
			var traitFields = traitLine.TraitString.Split(InputCultureInfo.TextInfo.ListSeparator[0]);

			if (traitFields.Length < 7)
			{
				throw new TraitImportException(String.Format("Error on line {0}: There are not enough fields.", traitLine.LineNumber));
			}

			if (traitFields.Length > 7)
			{
				throw new TraitImportException(String.Format("Error on line {0}: There are too many fields.", traitLine.LineNumber));
			}

			// The name is kept as written; only the description is trimmed.
			string traitName = traitFields[0];
			if (String.IsNullOrEmpty(traitName))
			{
				throw new TraitImportException(String.Format("Error on line {0}: The trait name field is empty.", traitLine.LineNumber));
			}

			string traitDescription = traitFields[1].Trim();

			Frs.Database.Data.Trait.TraitType traitType;
            try
            {
                // Type keywords are matched after upper-casing, so "rating" and "Rating" both map
                // to Int.
                traitType = GetTraitType(traitFields[2].ToUpper());
            }
            catch (StringDataException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The type field value is invalid.", traitLine.LineNumber));
            }

			short traitLength;
			try
			{
				// Int16.Parse uses the current culture, not InputCultureInfo; values above 32767
				// overflow and get the same message as non-numeric text.
				traitLength = Int16.Parse(traitFields[3]);
				if (traitLength < 0)
				{
					// The filter below only handles FormatException and OverflowException, so this
					// exception passes through it to the caller unchanged.
					throw new TraitImportException(String.Format("Error on line {0}: The length field value must be a positive integer.", traitLine.LineNumber));
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				throw new TraitImportException(String.Format("Error on line {0}: The length field value must be a positive integer.", traitLine.LineNumber));
			}

			short tratPrecision = 1;

			var defaultValueString = traitFields[4];
			object defaultValue = null;

		    switch (traitType)
		    {
		        // Dates ignore the default field: the default becomes an empty string, and length
		        // and precision are forced to 8 and 0 whatever the file said.
		        case Data.Trait.TraitType.DateTime:
		            defaultValue = string.Empty;
		            traitLength = 8;
		            tratPrecision = 0;
		            break;
		        case Data.Trait.TraitType.Double:
		            //double
		            if (!string.IsNullOrEmpty(defaultValueString))
		            {
		                try
		                {
		                    defaultValue = Double.Parse(defaultValueString, InputCultureInfo);
		                }
		                catch (FormatException)
		                {
		                    throw new TraitImportException(String.Format("Error on line {0}: The default value must be an integer or floating point number.", traitLine.LineNumber));
		                }

		                // The digits after the separator must not outnumber the precision; with
		                // the fixed precision of 1, "2.5" passes and "2.55" is rejected.
		                if (defaultValueString.Contains(InputCultureInfo.NumberFormat.NumberDecimalSeparator))
		                {
		                    var defaultValueParts = defaultValueString.Split(InputCultureInfo.NumberFormat.NumberDecimalSeparator[0]);
		                    if (defaultValueParts[1].Length > tratPrecision)
		                    {
		                        throw new TraitImportException(String.Format("Error on line {0}: The default value precision length is longer than the specified trait precision length value.", traitLine.LineNumber));
		                    }
		                }

		                // Strips a leading zero integer part so it does not count toward the
		                // length: "-0.5" becomes "5" (1 digit). "12.5" does not match, and after
		                // the separator and sign are removed it becomes "125" (3 digits).
		                var regexString = String.Format("^(-0*|0*){0}", Regex.Escape(InputCultureInfo.NumberFormat.NumberDecimalSeparator));
		                string validatedString = Regex.Replace(defaultValueString, regexString, string.Empty, RegexOptions.Compiled);
		                validatedString = validatedString.Replace(InputCultureInfo.NumberFormat.NumberDecimalSeparator, string.Empty);
		                validatedString = validatedString.Replace(InputCultureInfo.NumberFormat.NegativeSign, string.Empty);

		                // The length therefore counts the significant digits on both sides of the
		                // separator.
		                if (validatedString.Length > traitLength)
		                {
		                    throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
		                }
		            }
		            break;
		        case Data.Trait.TraitType.Int:
		            //int
		            if (!string.IsNullOrEmpty(defaultValueString))
		            {
		                try
		                {
		                    // Parsed with the current culture. The length check counts every
		                    // character except the negative sign, so "-123" needs a length of at
		                    // least 3.
		                    defaultValue = Int32.Parse(defaultValueString);
		                }
		                catch (FormatException)
		                {
		                    throw new TraitImportException(String.Format("Error on line {0}: The default value must be an integer.", traitLine.LineNumber));
		                }

		                var validatedString = defaultValueString.Replace(InputCultureInfo.NumberFormat.NegativeSign, string.Empty);
		                if (validatedString.Length > traitLength)
		                {
		                    throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
		                }
		            }
		            break;
		        case Data.Trait.TraitType.String:
		            // String defaults are checked by character count and stored even when empty,
		            // unlike the numeric types, where an empty default leaves the value null.
		            if (defaultValueString.Length > traitLength)
		            {
		                throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
		            }
		            defaultValue = defaultValueString;
		            break;
		    }

            Frs.Database.Data.Trait.TraitDataSource traitSource;
		    try
		    {
                // Matching is case-sensitive, and Enum.Parse also accepts numeric text such as
                // "1".
                traitSource = (Frs.Database.Data.Trait.TraitDataSource)Enum.Parse(typeof(Frs.Database.Data.Trait.TraitDataSource), traitFields[5], false);
            }
            catch (ArgumentException)
		    {
                throw new TraitImportException(String.Format("Error on line {0}: The data source field value is invalid.", traitLine.LineNumber));
            }

		    bool traitRepetitive;
            try
            {
                // Only text equal to "YES" after upper-casing sets the flag; any other text,
                // including an empty field, gives false.
                traitRepetitive = traitFields[6].ToUpper().Equals("YES");
            }
            catch (FormatException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The repetitive field value is invalid.", traitLine.LineNumber));
            }

			// Records from the 2.1 layout are never marked as system traits.
			var trait = new Frs.Database.Data.Trait
				{
					Name = traitName,
					Description = traitDescription,
					Type = traitType,
					Length = traitLength,
					Precision = tratPrecision,
					Repetitive = traitRepetitive,
					DataSource = traitSource,
					DefaultValue = defaultValue,
					SystemTrait = false
				};

			return trait;
		}

		/// <summary>
		/// Parses a 3.0 record of exactly nine fields: name, description, type, length, precision,
		/// repetitive, data source, default value, system trait. The shared fields are checked as
		/// in the 2.1 parser, but precision and both flags are read from the file.
		/// </summary>
		private Frs.Database.Data.Trait GetTraitFromLine(TraitLine traitLine)
		{
			var traitFields = traitLine.TraitString.Split(InputCultureInfo.TextInfo.ListSeparator[0]);

			if (traitFields.Length < 9)
			{
				throw new TraitImportException(String.Format("Error on line {0}: There are not enough fields.", traitLine.LineNumber));
			}

			if (traitFields.Length > 9)
			{
				throw new TraitImportException(String.Format("Error on line {0}: There are too many fields.", traitLine.LineNumber));
			}

			string traitName = traitFields[0];
			if (String.IsNullOrEmpty(traitName))
			{
				throw new TraitImportException(String.Format("Error on line {0}: The trait name field is empty.", traitLine.LineNumber));
			}

			string traitDescription = traitFields[1].Trim();

			Frs.Database.Data.Trait.TraitType traitType;
            try
            {
                traitType = GetTraitType(traitFields[2].ToUpper());
            }
            catch (StringDataException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The type field value is invalid.", traitLine.LineNumber));
            }

	        short traitLength;
			try
			{
				traitLength = Int16.Parse(traitFields[3]);
				if (traitLength < 0)
				{
					throw new TraitImportException(String.Format("Error on line {0}: The length field value must be a positive integer.", traitLine.LineNumber));
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				throw new TraitImportException(String.Format("Error on line {0}: The length field value must be a positive integer.", traitLine.LineNumber));
			}

	        short traitPrecision;
			try
			{
				// Precision must lie between 0 and the length; for example, length 5 with
				// precision 6 is rejected. This check runs before a date type resets both values.
				traitPrecision = Int16.Parse(traitFields[4]);
				if (traitPrecision < 0)
				{
					throw new TraitImportException(String.Format("Error on line {0}: The precision field value must be a positive integer.", traitLine.LineNumber));
				}
                if (traitPrecision > traitLength)
                {
                    throw new TraitImportException(String.Format("Error on line {0}: The precision field value cannot be larger than the length field value.", traitLine.LineNumber));
                }
			}
			catch (FormatException)
			{
				throw new TraitImportException(String.Format("Error on line {0}: The precision field value must be a positive integer.", traitLine.LineNumber));
			}

		    bool traitRepetitive;
            try
            {
                // Boolean.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace; anything else, such as "Yes", is reported as invalid.
                traitRepetitive = Boolean.Parse(traitFields[5]);
            }
            catch (FormatException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The repetitive field value is invalid.", traitLine.LineNumber));
            }

            Frs.Database.Data.Trait.TraitDataSource traitSource;
            try
            {
                traitSource = (Frs.Database.Data.Trait.TraitDataSource)Enum.Parse(typeof(Frs.Database.Data.Trait.TraitDataSource), traitFields[6], false);
            }
            catch (ArgumentException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The data source field value is invalid.", traitLine.LineNumber));
            }
            object defaultValue = null;
		    var defaultValueString = traitFields[7];

            switch (traitType)
            {
                case Data.Trait.TraitType.DateTime:
                    defaultValue = string.Empty;
                    traitLength = 8;
                    traitPrecision = 0;
                    break;
                case Data.Trait.TraitType.Double:
                    //double
                    if (!string.IsNullOrEmpty(defaultValueString))
                    {
                        try
                        {
                            defaultValue = Double.Parse(defaultValueString, InputCultureInfo);
                        }
                        catch (FormatException)
                        {
                            throw new TraitImportException(String.Format("Error on line {0}: The default value must be an integer or floating point number.", traitLine.LineNumber));
                        }

                        if (defaultValueString.Contains(InputCultureInfo.NumberFormat.NumberDecimalSeparator))
                        {
                            var defaultValueParts = defaultValueString.Split(InputCultureInfo.NumberFormat.NumberDecimalSeparator[0]);
                            // Uses the same digit rule as the 2.1 parser but with the precision
                            // from the file: with precision 2, "3.14" passes and "3.141" fails.
                            if (defaultValueParts[1].Length > traitPrecision)
                            {
                                throw new TraitImportException(String.Format("Error on line {0}: The default value precision length is longer than the specified trait precision length value.", traitLine.LineNumber));
                            }
                        }

                        var regexString = String.Format("^(-0*|0*){0}", Regex.Escape(InputCultureInfo.NumberFormat.NumberDecimalSeparator));
                        string validatedString = Regex.Replace(defaultValueString, regexString, string.Empty, RegexOptions.Compiled);
                        validatedString = validatedString.Replace(InputCultureInfo.NumberFormat.NumberDecimalSeparator, string.Empty);
                        validatedString = validatedString.Replace(InputCultureInfo.NumberFormat.NegativeSign, string.Empty);

                        if (validatedString.Length > traitLength)
                        {
                            throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
                        }
                    }
                    break;
                case Data.Trait.TraitType.Int:
                    //int
                    if (!string.IsNullOrEmpty(defaultValueString))
                    {
                        try
                        {
                            defaultValue = Int32.Parse(defaultValueString);
                        }
                        catch (FormatException)
                        {
                            throw new TraitImportException(String.Format("Error on line {0}: The default value must be an integer.", traitLine.LineNumber));
                        }

                        var validatedString = defaultValueString.Replace(InputCultureInfo.NumberFormat.NegativeSign, string.Empty);
                        if (validatedString.Length > traitLength)
                        {
                            throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
                        }
                    }
                    break;
                case Data.Trait.TraitType.String:
                    if (defaultValueString.Length > traitLength)
                    {
                        throw new TraitImportException(String.Format("Error on line {0}: The default value length is longer than the specified trait length value.", traitLine.LineNumber));
                    }
                    defaultValue = defaultValueString;
                    break;
            }

            bool traitSystem;
            try
            {
                // Uses the same true/false rules as the repetitive field.
                traitSystem = Boolean.Parse(traitFields[8]);
            }
            catch (FormatException)
            {
                throw new TraitImportException(String.Format("Error on line {0}: The system trait field value is invalid.", traitLine.LineNumber));
            }

			var trait = new Frs.Database.Data.Trait
				{
					Name = traitName,
					Description = traitDescription,
					Type = traitType,
					Length = traitLength,
					Precision = traitPrecision,
					Repetitive = traitRepetitive,
					DataSource = traitSource,
					DefaultValue = defaultValue,
					SystemTrait = traitSystem
				};

			return trait;
		}

        /// <summary>
        /// Returns UnknownFormat for an empty file, where the first read gives null. A
        /// "FILECREATED" prefix marks the 3.0 layout whatever its field count; otherwise the line
        /// must split into exactly seven fields to be taken as a 2.1 record.
        /// </summary>
        private CsvFileFormat GetFileFormat(string line)
        {
            if (line == null) { return CsvFileFormat.UnknownFormat; }
            var traitFields = line.Split(InputCultureInfo.TextInfo.ListSeparator[0]);
            if (line.StartsWith("FILECREATED")) { return CsvFileFormat.New30Format; }
            if (traitFields.Length != 7) { return CsvFileFormat.UnknownFormat; }
            return CsvFileFormat.Orginal21;
        }

        /// <summary>
        /// Maps the file's upper-cased type keywords to trait types: RATING to Int, NUMBER to
        /// Double, DATE to DateTime, TEXT to String. Any other text throws StringDataException,
        /// which both parsers turn into a TraitImportException that names the line.
        /// </summary>
        private static Data.Trait.TraitType GetTraitType(string type)
        {
            switch (type)
            {
                case "RATING":
                    return Frs.Database.Data.Trait.TraitType.Int;
                case "NUMBER":
                    return Frs.Database.Data.Trait.TraitType.Double;
                case "DATE":
                    return Frs.Database.Data.Trait.TraitType.DateTime;
                case "TEXT":
                    return Frs.Database.Data.Trait.TraitType.String;
            }

            throw new StringDataException("Not a proper Trait Type");
        }

		#endregion
	}
}
