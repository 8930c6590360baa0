/*
 * Keeps an INI file as sections in the inherited _dic, each section a case-insensitive
 * KeyValuePairs. ReadFromFile parses a file into it and WriteToFile writes it back. Lines that are
 * neither headers nor keys are stored under hidden names with surrounding spaces, so they are
 * written back, while enumeration, Sections, Keys and ContainsKey skip them through
 * IsValidSection. The indexers trim section names, and the static GetValue reads one value
 * straight from a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CommTools
{
	public class IniTable : SectionKeyPairs
	{
		private string _filePath = string.Empty;

		/// <summary>
		/// Flattens key names across all valid sections; a name used in two sections appears twice.
		/// </summary>
		public override ICollection<string> Keys
		{
			get
			{
				List<string> keys = new List<string>();
				foreach(var section in this)
				{
					foreach(var key in section.Value.Keys)
					{
						keys.Add(key);
					}
				}

				return keys;
			}
		}

		/// <summary>
		/// Please use "KeyValues".
		/// </summary>
		public override ICollection<KeyValuePairs> Values { get { throw new NotImplementedException("Please use 'KeyValues' property instead."); } }

		public virtual ICollection<KeyValuePairs> KeyValues
		{
			get
			{
				var keyValues = new List<KeyValuePairs>();
				foreach(var section in this)
				{
					keyValues.Add(section.Value);
				}

				return keyValues;
			}
		}

		public virtual List<string> Sections { get { return (from section in this where IsValidSection(section) select section.Key).ToList(); } }

		/// <summary>
		/// Trimming makes " Disk " and "Disk" the same section, but also keeps hidden entries,
		/// whose names start and end with spaces, out of reach here.
		/// </summary>
		public override KeyValuePairs this[string sectionName]
		{
			get { return base[sectionName.Trim()]; }
			set { base[sectionName.Trim()] = value; }
		}

		public string this[string sectionName, string keyName]
		{
			get { return this[sectionName][keyName]; }
			set { this[sectionName][keyName] = value; }
		}

		public IniTable() { }

		/// <summary>
		/// The path is kept for WriteToFile even when no file exists yet.
		/// </summary>
		public IniTable(string filePath)
		{
			_filePath = filePath;

			if(File.Exists(filePath))
			{
				ReadFromFile(filePath);
			}
		}

		public bool ReadFromFile(string filePath)
		{
			_filePath = filePath;

			try
			{
				using(var sr = new StreamReader(_filePath))
				{
					string currentLine = null;
					KeyValuePairs currentSection = null;
					int otherFormCount = 0;
					while((currentLine = sr.ReadLine()) != null)
					{
						// get location of equals character
						var equalsIndex = currentLine.IndexOf('=');

						// get property name
						string propertyName = null;
						if(equalsIndex >= 0)
						{
							propertyName = currentLine.Substring(0, equalsIndex).Trim();
						}

						// section handling
						if(currentLine.StartsWith("[") && currentLine.TrimEnd().EndsWith("]"))
						{
							// save current section
							currentLine = currentLine.TrimEnd();
							// Strips the brackets and trims the inside, so "[ Disk 1 ]" becomes
							// "Disk 1". A repeated header reopens the existing section, and "[]"
							// leaves no current section, which sends later key lines to hidden
							// entries.
							currentLine = currentLine.Substring(1, currentLine.Length - 2).Trim();
							if(currentLine.Length > 0)
							{
								if(!ContainsSection(currentLine))
								{
									base[currentLine] = (currentSection = new KeyValuePairs());
								}
								else
								{
									currentSection = this[currentLine];
								}

								// Keeps the section valid, and written, even if it gets no keys.
								currentSection.KeepEmptySection = true;
							}
							else
							{
								currentSection = null;
							}
						}
							// key and value exist
						else if(!string.IsNullOrWhiteSpace(propertyName) && currentSection != null)
						{
							// get value
							var value = string.Empty;
							// Only the first '=' splits, so "1=select disk=2" gives key "1" and
							// value "select disk=2".
							if(currentLine.Length > (equalsIndex + 1))
							{
								value = currentLine.Substring(equalsIndex + 1).Trim();
							}

							// remove quotes
							if(value.Length > 1 && ((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'"))))
							{
								// A quoted value keeps the inner spaces that the trim above would
								// otherwise remove.
								value = value.Substring(1, value.Length - 2);
							}

							// save value to current section
							currentSection[propertyName] = value;
						}
						else
						{
							// Blank lines, comments, lines before the first section and lines
							// without '=' are kept whole under a numbered name with surrounding
							// spaces. base is used because this indexer would trim those spaces.
							base[" !!OtherForm" + (++otherFormCount) + "!! "][string.Empty] = currentLine;
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Sections read before the error stay in the table.
				LanrizoLogger.Log(LogLevel.Error, "Failed reading the file: " + ex.Message);
				return false;
			}

			return true;
		}

		public virtual bool WriteToFile(string filePath = null)
		{
			if(string.IsNullOrEmpty(filePath))
			{
				filePath = _filePath;
			}

			try
			{
				using(StreamWriter wr = new StreamWriter(filePath))
				{
					foreach(var section in _dic)
					{
						// Hidden entries are recognised by their untrimmed names and written back
						// as their stored raw line.
						if(section.Key.Trim().Length != section.Key.Length)
						{
							wr.WriteLine(section.Value[string.Empty]);
						}
						else
						{
							if(section.Value.Count > 0 || section.Value.KeepEmptySection)
							{
								wr.WriteLine("[{0}]", section.Key);
								foreach(var key in section.Value)
								{
									if(!string.IsNullOrWhiteSpace(key.Key))
									{
										// Values with leading or trailing whitespace are quoted so
										// that ReadFromFile's trim and unquote give the same value
										// back.
										if(key.Value.Trim().Length < key.Value.Length)
										{
											wr.WriteLine("{0}=\"{1}\"", key.Key, key.Value);
										}
										else
										{
											wr.WriteLine("{0}={1}", key.Key, key.Value);
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				LanrizoLogger.Log(LogLevel.Error, "Failed writing the file: " + ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Unlike the indexer, this does not trim the name; a blank name gives false.
		/// </summary>
		public bool ContainsSection(string sectionName)
		{
			if(string.IsNullOrWhiteSpace(sectionName))
			{
				return false;
			}

			return base.ContainsKey(sectionName);
		}

		/// <summary>
		/// Searches every valid section for the key, case-insensitively.
		/// </summary>
		public override bool ContainsKey(string keyName)
		{
			if(string.IsNullOrWhiteSpace(keyName))
			{
				return false;
			}

			foreach(var section in this)
			{
				if(section.Value.ContainsKey(keyName))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The foreach loops in this class use this filter, so they skip hidden and empty sections;
		/// WriteToFile enumerates _dic directly to reach them.
		/// </summary>
		public IEnumerator<KeyValuePair<string, KeyValuePairs>> GetEnumerator()
		{
			return _dic.Where(section => IsValidSection(section)).GetEnumerator();
		}

		public static bool IsValidSection(KeyValuePair<string, KeyValuePairs> keyValuePair)
		{
			return keyValuePair.Key.Trim().Length == keyValuePair.Key.Length &&
			       (keyValuePair.Value != null && (keyValuePair.Value.Count > 0 || keyValuePair.Value.KeepEmptySection));
		}

		/// <summary>
		/// Returns null for a missing section or key, where a missing key read through the indexer
		/// gives an empty string.
		/// </summary>
		public static string GetValue(string filePath, string sectionName, string keyName)
		{
			IniTable iniTable = new IniTable();
			iniTable.ReadFromFile(filePath);
			if(iniTable.ContainsSection(sectionName) &&
			   iniTable[sectionName].ContainsKey(keyName))
			{
				return iniTable[sectionName][keyName];
			}
			return null;
		}
	}
}
