/*
 * Keeps per-user game profiles on disk. Each profile lives in its own directory named by a GUID
 * and is described by a user.info text-block file that lists its saves. HOUserProfileManager scans
 * every profile directory when it is constructed, keys profiles by name ignoring case, and tracks
 * which one is current by writing a current flag into the profile files. HOUserProfile owns a list
 * of SaveInfo entries: SaveGame(fileName) writes a world save file plus an entry, while SaveGame()
 * records a statistics entry with no save file. Most profile changes end with SaveProfile, which
 * rebuilds user.info from the list through SetSaveInfo and AddChildTextBlock and then reads it
 * back through GetSaveInfo.
 */
using Engine;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.UISystem;
using Engine.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Engine.SoundSystem;
using System.Windows.Forms;
using Engine.Renderer;
using Engine.MapSystem;
using GameEntities;

namespace Game
{
	/// <summary>
	/// One entry in a profile's save list, converted to and from a TextBlock child whose name is
	/// the map name and whose attributes hold the fields. An entry with a SaveFile points at a
	/// world save on disk. An entry without one is a statistics record written by
	/// HOUserProfile.SaveGame().
	/// </summary>
	public class SaveInfo
	{
		#region Static Methods
		/// <summary>
		/// Returns null unless the block exists and its name starts with "level" in any case, so
		/// children with other names are skipped by every reader. Each missing or empty attribute
		/// falls back to zero or string.Empty. An unparsable number also ends up as zero, because
		/// TryParse writes its default on failure.
		/// </summary>
		public static SaveInfo GetSaveInfo(HOUserProfile userProfile, TextBlock block)
		{
			if (block != null)
			{
				if (!string.IsNullOrEmpty(block.Name))
				{
					if (block.Name.ToLower().StartsWith("level"))
					{
						// The block name becomes MapName. The constructor's fresh SaveID is
						// replaced below by the stored one or by Guid.Empty.
						SaveInfo si = new SaveInfo(userProfile, block.Name);
						if (!string.IsNullOrEmpty(block.GetAttribute("ProgressCurrent")))
						{
							int.TryParse(block.GetAttribute("ProgressCurrent"), out si._progressCurrent);
						}
						else
						{
							si._progressCurrent = 0;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("ProgressTotal")))
						{
							int.TryParse(block.GetAttribute("ProgressTotal"), out si._progressTotal);
						}
						else
						{
							si._progressTotal = 0;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("ProgressTime")))
						{
							float.TryParse(block.GetAttribute("ProgressTime"), out si._progressTime);
						}
						else
						{
							si._progressTime = 0f;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("PreviewFile")))
						{
							si._previewFile = block.GetAttribute("PreviewFile");
						}
						else
						{
							si._previewFile = string.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("SaveFile")))
						{
							si._saveFile = block.GetAttribute("SaveFile");
						}
						else
						{
							si._saveFile = string.Empty;
						}
						if (!string.IsNullOrEmpty(block.GetAttribute("MapFile")))
						{
							si._mapFile = block.GetAttribute("MapFile");
						}
						else
						{
							si._mapFile = string.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("LevelName")))
						{
							si._levelName = block.GetAttribute("LevelName");
						}
						else
						{
							si._levelName = string.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("LevelInfo")))
						{
							si._levelInfo = block.GetAttribute("LevelInfo");
						}
						else
						{
							si._levelInfo = string.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("SaveID")))
						{
							// The Guid constructor throws FormatException on a malformed value;
							// nothing here catches it, so the exception reaches the caller.
							si._saveID = new Guid(block.GetAttribute("SaveID"));
						}
						else
						{
							si._saveID = Guid.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("Kubok")))
						{
							si._kubok = block.GetAttribute("Kubok");
						}
						else
						{
							si._kubok = string.Empty;
						}

						if (!string.IsNullOrEmpty(block.GetAttribute("Medal")))
						{
							si._medal = block.GetAttribute("Medal");
						}
						else
						{
							si._medal = string.Empty;
						}
						return si;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes each non-default field as an attribute of b. For every field except
		/// ProgressCurrent, a default value (zero, empty or Guid.Empty) deletes the attribute
		/// instead, so GetSaveInfo reads it back as that default.
		/// </summary>
		public void SetSaveInfo(TextBlock b)
		{
			if (b != null)
			{
				if (_progressCurrent != 0)
				{
					b.SetAttribute("ProgressCurrent", _progressCurrent.ToString());
				}
				else
				{
				}

				if (_progressTotal != 0)
				{
					b.SetAttribute("ProgressTotal", _progressTotal.ToString());
				}
				else
				{
					b.DeleteAttribute("ProgressTotal");
				}

				if (_progressTime != 0f)
				{
					b.SetAttribute("ProgressTime", _progressTime.ToString());
				}
				else
				{
					b.DeleteAttribute("ProgressTime");
				}

				if (!string.IsNullOrEmpty(_previewFile))
				{
					b.SetAttribute("PreviewFile", _previewFile);
				}
				else
				{
					b.DeleteAttribute("PreviewFile");
				}

				if (!string.IsNullOrEmpty(_saveFile))
				{
					b.SetAttribute("SaveFile", _saveFile);
				}
				else
				{
					b.DeleteAttribute("SaveFile");
				}
				if (!string.IsNullOrEmpty(_mapFile))
				{
					b.SetAttribute("MapFile", _mapFile);
				}
				else
				{
					b.DeleteAttribute("MapFile");
				}

				if (!string.IsNullOrEmpty(_levelName))
				{
					b.SetAttribute("LevelName", _levelName);
				}
				else
				{
					b.DeleteAttribute("LevelName");
				}

				if (!string.IsNullOrEmpty(_levelInfo))
				{
					b.SetAttribute("LevelInfo", _levelInfo);
				}
				else
				{
					b.DeleteAttribute("LevelInfo");
				}

				if (_saveID != Guid.Empty)
				{
					// SaveID is stored in the "N" format, 32 hex digits with no hyphens, which is
					// also the form SaveProfile compares child SaveID attributes against.
					b.SetAttribute("SaveID", _saveID.ToString(HOUserProfile.FileNameFormat));
				}
				else
				{
					b.DeleteAttribute("SaveID");
				}

				if (!string.IsNullOrEmpty(_kubok))
				{
					b.SetAttribute("Kubok", _kubok);
				}
				else
				{
					b.DeleteAttribute("Kubok");
				}

				if (!string.IsNullOrEmpty(_medal))
				{
					b.SetAttribute("Medal", _medal);
				}
				else
				{
					b.DeleteAttribute("Medal");
				}
			}
		}

		/// <summary>
		/// Writes this entry into parentBlock's children. It reuses a child that GetSaveInfo
		/// accepts and that matches on SaveFile (case-insensitive), ProgressCurrent, ProgressTotal
		/// and map name; otherwise it adds a child named after MapName. Returns false, writing
		/// nothing, when parentBlock is null or MapName is empty.
		/// </summary>
		public bool AddChildTextBlock(ref TextBlock parentBlock)
		{
			if (parentBlock != null)
			{
				if (!string.IsNullOrEmpty(_mapName))
				{
					TextBlock tb = null;
					if (parentBlock.Children != null)
					{
						foreach (TextBlock b in parentBlock.Children)
						{
							SaveInfo si = GetSaveInfo(_userProfile, b);
							if (si != null)
							{
								// Matching ignores SaveID, so two entries equal in these four
								// values share one child, and the later SetSaveInfo overwrites the
								// earlier entry's attributes.
								if (string.Compare(si.SaveFile, _saveFile, true) == 0)
								{
									if (si.ProgressCurrent == _progressCurrent)
									{
										if (si.ProgressTotal == _progressTotal)
										{
											if (string.Compare(si.MapName, _mapName, true) == 0)
											{
												tb = b;
												break;
											}
										}
									}
								}
							}
						}
					}
					if (tb == null)
					{
						tb = parentBlock.AddChild(_mapName);
					}
					SetSaveInfo(tb);
					return true;
				}
			}
			return false;
		}
		#endregion Static Methods
		#region Attributes
		/// <summary>
		/// Profile that owns this entry; the full-path properties resolve relative file names
		/// against its directory.
		/// </summary>
		protected HOUserProfile _userProfile = null;
		protected string _mapFile = string.Empty;
		/// <summary>
		/// Also used as the name of the TextBlock child, and GetSaveInfo reads back only names
		/// starting with "level".
		/// </summary>
		protected string _mapName = string.Empty;
		protected string _levelName = string.Empty;
		protected string _levelInfo = string.Empty;
		protected int _progressCurrent = 0;
		protected int _progressTotal = 0;
		protected float _progressTime = 0f;
		protected string _kubok = string.Empty;
		protected string _medal = string.Empty;
		protected string _previewFile = string.Empty;
		/// <summary>
		/// File name relative to the profile directory; empty for statistics records made by
		/// SaveGame().
		/// </summary>
		protected string _saveFile = string.Empty;
		protected Guid _saveID = Guid.Empty;
		#endregion Attributes
		#region Конструктор
		/// <summary>
		/// Every new entry, including copies and entries about to be filled by GetSaveInfo, starts
		/// with a fresh random SaveID.
		/// </summary>
		public SaveInfo(HOUserProfile userProfile, string mapName)
		{
			this._userProfile = userProfile;
			this._mapName = mapName;
			this._saveID = Guid.NewGuid();
		}
		#endregion
		#region Properties

		public HOUserProfile UserProfile
		{
			get { return _userProfile; }
		}

		public string MapFile
		{
			get { return _mapFile; }
			set { _mapFile = value; }
		}

		public string MapName
		{
			get { return _mapName; }
		}

		public string LevelName
		{
			get { return _levelName; }
			set { _levelName = value; }
		}

		public string LevelInfo
		{
			get { return _levelInfo; }
			set { _levelInfo = value; }
		}

		public int ProgressCurrent
		{
			get { return _progressCurrent; }
			set { _progressCurrent = value; }
		}

		public int ProgressTotal
		{
			get { return _progressTotal; }
			set { _progressTotal = value; }
		}

		public float ProgressTime
		{
			get { return _progressTime; }
			set { _progressTime = value; }
		}
		public string Kubok
		{
			get { return _kubok; }
			set { _kubok = value; }
		}
		public string Medal
		{
			get { return _medal; }
			set { _medal = value; }
		}
		/// <summary>
		/// Completion fraction. Equal counts give 1, or 0 when both are zero. A smaller current
		/// gives the ratio, e.g. 3 of 4 gives 0.75. A current above total gives 0.
		/// </summary>
		public float Progress
		{
			get
			{

				if (_progressCurrent == _progressTotal) return _progressCurrent == 0 ? 0f : 1f;

				if (_progressCurrent < _progressTotal) return ((float)_progressCurrent / _progressTotal);

				return 0f;
			}
		}
		/// <summary>
		/// True only when every item is collected, the count is nonzero and some time was recorded;
		/// 5 of 5 at time 0 still counts as not passed.
		/// </summary>
		public bool IsPassed
		{
			get
			{
				return (ProgressCurrent == ProgressTotal) && (ProgressCurrent != 0) && (ProgressTime > 0f);
			}
		}

		public string PreviewFile
		{
			get { return _previewFile; }
			set { _previewFile = value; }
		}

		/// <summary>
		/// Empty when there is no preview file or no owning profile; otherwise the file name joined
		/// to the profile directory.
		/// </summary>
		public string PreviewFileFullPath
		{
			get
			{
				if (!string.IsNullOrEmpty(_previewFile))
				{
					if (_userProfile != null)
					{
						return Path.Combine(_userProfile.DirectoryPath, _previewFile);
					}
				}
				return string.Empty;
			}
		}

		public string SaveFile
		{
			get { return _saveFile; }
			set { _saveFile = value; }
		}

		/// <summary>
		/// Same rule as PreviewFileFullPath. SaveGame(fileName) passes this path to WorldSave, so
		/// the entry's profile decides where the world file lands.
		/// </summary>
		public string SaveFileFullPath
		{
			get
			{
				if (!string.IsNullOrEmpty(_saveFile))
				{
					if (_userProfile != null)
					{
						return Path.Combine(_userProfile.DirectoryPath, _saveFile);
					}
				}
				return string.Empty;
			}
		}

		public Guid SaveID
		{
			get { return _saveID; }
			set { _saveID = value; }
		}
		#endregion Properties

		/// <summary>
		/// Copies every field except SaveID, which the constructor sets to a new value, so the copy
		/// and the original never match by SaveID in SaveProfile or UpdateSavesList.
		/// </summary>
		public SaveInfo Copy()
		{
			return new SaveInfo(_userProfile, _mapName) { _levelInfo = _levelInfo, _levelName = _levelName, _mapFile = _mapFile, _previewFile = _previewFile, _progressCurrent = _progressCurrent, _progressTime = _progressTime, _progressTotal = _progressTotal, _saveFile = _saveFile, _kubok = _kubok, _medal = _medal };
		}

		/// <summary>
		/// Completion ratio divided by ProgressTime, or 0 when total or time is zero; e.g. 4 of 4
		/// in time 200 gives 1 / 200 = 0.005. Unlike Progress, the ratio is not clamped, so 6 of 4
		/// gives 1.5 before the division.
		/// </summary>
		public float Summary
		{
			get 
			{
				if (_progressTotal != 0 && _progressTime != 0f)
				{
					float result = (float)ProgressCurrent / ProgressTotal;
					return result / _progressTime;
				}
				return 0f;
			}
		}

	}

	/// <summary>
	/// One player's profile: a GUID-named directory holding user.info, save files and previews,
	/// plus the in-memory list of SaveInfo entries read from and written back to user.info. The
	/// constructor is protected, so outside code gets instances through GetUserProfile and
	/// CreateUserProfile.
	/// </summary>
	public class HOUserProfile
	{
		#region Static Attributes
		public static string SaveExtension = "save";
		public static string UserInfoFileName = "user.info";
		/// <summary>
		/// Guid format "N" (32 lowercase hex digits without hyphens), used for directory names,
		/// SaveID attributes and new save file names.
		/// </summary>
		public static string FileNameFormat = "N";
		#endregion Static Attributes
		#region Fields
		string _name = string.Empty;
		Guid _userID = Guid.Empty;
		string _directoryPath = string.Empty;
		bool _isCurrent = false;
		List<SaveInfo> _saves = new List<SaveInfo>();
		#endregion
		#region Конструктор
		protected HOUserProfile(Guid id, string directoryPath)
		{
			this._userID = id;
			this._directoryPath = directoryPath;
		}
		#endregion
		#region Static Methods

		/// <summary>
		/// Loads the profile in path. Returns null unless the directory exists, its name parses as
		/// a non-empty GUID, user.info exists and has a UserInfo child, and that child's userID
		/// attribute equals the directory name. Any exception, such as a directory name that isn't
		/// a GUID, is swallowed and gives null.
		/// </summary>
		public static HOUserProfile GetUserProfile(string path)
		{
			HOUserProfile result = null;
			try
			{
				DirectoryInfo di = new DirectoryInfo(path);
				if (di.Exists)
				{
					Guid userID = new Guid(di.Name);
					if (userID != Guid.Empty)
					{
						string userInfoFilePath = Path.Combine(path, UserInfoFileName);
						if (File.Exists(userInfoFilePath))
						{
							TextBlock tb = TextBlockUtils.LoadFromRealFile(userInfoFilePath);
							if (tb != null) tb = tb.FindChild("UserInfo");
							if (tb != null)
							{
								if (string.Compare(tb.Name, "UserInfo", true) == 0)
								{
									string str = tb.GetAttribute("userID");
									if (!string.IsNullOrEmpty(str))
									{
										// The comparison is case-sensitive, so the attribute must
										// be spelled exactly like the directory, e.g. both in the
										// lowercase "N" form that SaveProfile and
										// CreateUserProfile write.
										if (string.Compare(di.Name, str) == 0)
										{
											result = new HOUserProfile(userID, path);
											str = tb.GetAttribute("name");
											if (!string.IsNullOrEmpty(str))
											{
												result.Name = str;
											}
											str = tb.GetAttribute("current");
											bool isCurrent = false;
											// A missing or unparsable current attribute leaves
											// Current false.
											if (!string.IsNullOrEmpty(str) && bool.TryParse(str, out isCurrent))
											{
												result.Current = isCurrent;
											}
											result.UpdateSavesList(tb);
										}
									}
								}
							}
						}
					}
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Creates a profile directory under baseDirectory and writes its user.info. Returns null
		/// when either argument is empty after trimming or when baseDirectory doesn't exist.
		/// </summary>
		public static HOUserProfile CreateUserProfile(string baseDirectory, string name)
		{
			HOUserProfile result = null;
			if (!string.IsNullOrEmpty(name)) name = name.Trim();
			if (!string.IsNullOrEmpty(baseDirectory) && !string.IsNullOrEmpty(name))
			{
				if (Directory.Exists(baseDirectory))
				{
					Guid id = Guid.Empty;
					string path = baseDirectory;
					// Draws GUIDs until one names no existing directory; a clash resets id to
					// Guid.Empty to keep the loop going.
					do
					{
						id = Guid.NewGuid();
						path = Path.Combine(baseDirectory, id.ToString(FileNameFormat));
						if (Directory.Exists(path)) id = Guid.Empty;
					} while (id == Guid.Empty);
					if (Directory.CreateDirectory(path) != null)
					{
						result = new HOUserProfile(id, path);
						result.Name = name;
						result.SaveProfile();
					}
				}
			}
			return result;
		}
		#endregion Static Methods

		#region Properties
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		public Guid ID
		{
			get { return _userID; }
		}
				
		public string DirectoryPath
		{
			get { return _directoryPath; }
		}

		public bool Current
		{
			get { return _isCurrent; }
			set { _isCurrent = value; }
		}

		public List<SaveInfo> Saves
		{
			get { return _saves; }
		}

		/// <summary>
		/// Entries that have a save file, sorted by SaveFile ignoring case. Each entry is inserted
		/// before the first element that is not smaller, so files b.save then a.save give [a.save,
		/// b.save]. Among equal names, the entry added later ends up first. Statistics records are
		/// left out.
		/// </summary>
		public List<SaveInfo> SavesForSlots
		{
			get
			{
				List<SaveInfo> result = new List<SaveInfo>();
				int index = -1;
				foreach (SaveInfo si in _saves)
				{
					if (!string.IsNullOrEmpty(si.SaveFile))
					{
						index = -1;
						for (int i = 0; i < result.Count; i++)
						{
							if (string.Compare(si.SaveFile, result[i].SaveFile, true) <= 0)
							{
								index = i;
								break;
							}
						}
						if (index > -1)
						{
							result.Insert(index, si);
						}
						else
						{
							result.Add(si);
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Best statistics record per map. Entries without a save file are grouped by map name
		/// ignoring case, the one with the highest Progress is kept (the first seen on a tie), and
		/// the results are sorted by MapName ignoring case. E.g. two records for level1 at 0.5 and
		/// 0.75 yield only the 0.75 one.
		/// </summary>
		public List<SaveInfo> SavesForStatistics
		{
			get
			{
				List<SaveInfo> result = new List<SaveInfo>();
				Dictionary<string, SaveInfo> bestByMap = new Dictionary<string, SaveInfo>(StringComparer.OrdinalIgnoreCase);
				SaveInfo si = null;
				foreach (SaveInfo item in _saves)
				{
					if (string.IsNullOrEmpty(item.SaveFile))
					{
						si = null;
						if (!bestByMap.TryGetValue(item.MapName.ToLower(), out si))
						{
							bestByMap[item.MapName.ToLower()] = item;
						}
						else
						{
							if (si.Progress < item.Progress)
							{
								bestByMap[item.MapName.ToLower()] = item;
							}
						}
					}
				}
				int index = -1;
				if (bestByMap.Count > 0)
				{
					foreach (string str in bestByMap.Keys)
					{
						index = -1;
						for (int i = 0; i < result.Count; i++)
						{
							if (string.Compare(bestByMap[str].MapName, result[i].MapName, true) <= 0)
							{
								index = i;
								break;
							}
						}
						if (index < 0)
						{
							result.Add(bestByMap[str]);
						}
						else
						{
							result.Insert(index, bestByMap[str]);
						}
					}
				}
				return result;
			}
		}
		#endregion Prooerties
		#region Methods
		/// <summary>
		/// Random GUID name with the save extension; Path.ChangeExtension supplies the dot.
		/// </summary>
		public string GetNewSaveFileName()
		{
			return Path.ChangeExtension(Guid.NewGuid().ToString(FileNameFormat), HOUserProfile.SaveExtension);
		}

		/// <summary>
		/// Deletes every entry's preview and save file, ignoring errors per entry so one locked
		/// file doesn't stop the rest. It then empties the list and rewrites user.info.
		/// </summary>
		public void Reset()
		{
			foreach (SaveInfo si in _saves)
			{
				try
				{
					if (!string.IsNullOrEmpty(si.PreviewFile) && File.Exists(si.PreviewFileFullPath))
					{
						File.Delete(si.PreviewFileFullPath);
					}
					if (!string.IsNullOrEmpty(si.SaveFile) && File.Exists(si.SaveFileFullPath))
					{
						File.Delete(si.SaveFileFullPath);
					}
				}
				catch
				{
				}
			}
			_saves.Clear();
			SaveProfile();
		}

		/// <summary>
		/// Merges the Saves child of block into the list. An entry with a known SaveID gets its map
		/// file, preview, progress and save file refreshed, leaving its level name, level info,
		/// Kubok and Medal as they are. An entry with an unknown SaveID is appended, and children
		/// that GetSaveInfo rejects are skipped.
		/// </summary>
		protected void UpdateSavesList(TextBlock block)
		{
			if (block != null)
			{
				TextBlock childSaves = block.FindChild("Saves");
				if (childSaves != null)
				{
					if (childSaves.Children != null)
					{
						foreach (TextBlock tb in childSaves.Children)
						{
							int index = -1;
							SaveInfo si = SaveInfo.GetSaveInfo(this, tb);
							if (si != null)
							{
								index = _saves.FindIndex(s => s.SaveID == si.SaveID);
								if (index > -1)
								{
									SaveInfo existing = _saves[index];
									existing.MapFile = si.MapFile;
									existing.PreviewFile = si.PreviewFile;
									existing.ProgressCurrent = si.ProgressCurrent;
									existing.ProgressTime = si.ProgressTime;
									existing.ProgressTotal = si.ProgressTotal;
									existing.SaveFile = si.SaveFile;
								}
								else
								{
									_saves.Add(si);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds user.info from the in-memory state, writes it, then merges the written tree
		/// back through UpdateSavesList. Returns false only when the writing or the merge throws; a
		/// failed delete is ignored.
		/// </summary>
		public bool SaveProfile()
		{
			string userInfoPath = Path.Combine(_directoryPath, UserInfoFileName);
			TextBlock rootTB = null;
			try
			{
				// The old file is removed first, so the load branch below runs only if deleting it
				// failed; otherwise every write starts from a fresh UserInfo block.
				if (File.Exists(userInfoPath)) File.Delete(userInfoPath);
			}
			catch
			{
			}

			if (File.Exists(userInfoPath))
			{
				rootTB = TextBlockUtils.LoadFromRealFile(userInfoPath);

				if (rootTB == null)
				{
					rootTB = new TextBlock();
					rootTB.Name = "UserInfo";
				}
				else
				{
					TextBlock childRoot = rootTB.FindChild("UserInfo");
					if (childRoot == null)
					{
						rootTB = rootTB.AddChild("UserInfo");
					}
					else
					{
						rootTB = childRoot;
					}
				}
			}
			else
			{
				rootTB = new TextBlock();
				rootTB.Name = "UserInfo";
			}
			rootTB.SetAttribute("userID", _userID.ToString(FileNameFormat));
			rootTB.SetAttribute("name", _name);
			// The current attribute is written only for the current profile and removed otherwise.
			if (Current) rootTB.SetAttribute("current", Current.ToString());
			else rootTB.DeleteAttribute("current");
			TextBlock childSaves = rootTB.FindChild("Saves");
			if (childSaves == null)
			{
				childSaves = rootTB.AddChild("Saves");
			}
			// Each entry updates the child whose SaveID attribute matches its "N"-formatted
			// SaveID. An entry with no such child goes through AddChildTextBlock, which may still
			// merge it into a matching child or add a new one.
			foreach (SaveInfo si in Saves)
			{
				bool found = (childSaves.Children != null);
				if (found)
				{
					found = false;
					foreach (TextBlock tb in childSaves.Children)
					{
						string childGuid = tb.GetAttribute("SaveID");
						if (string.Compare(childGuid, si.SaveID.ToString(FileNameFormat)) == 0)
						{
							si.SetSaveInfo(tb);
							found = true;
							break;
						}
					}
				}
				if (!found)
				{
					si.AddChildTextBlock(ref childSaves);
				}
			}
			try
			{
				// StreamWriter overwrites the file; any exception from writing or merging makes
				// the method return false.
				using (StreamWriter sw = new StreamWriter(userInfoPath))
				{
					sw.Write(rootTB.DumpToString());
				}
				UpdateSavesList(rootTB);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Every entry, save or statistics record, whose map name equals mapName ignoring case; an
		/// empty list for an empty name.
		/// </summary>
		public List<SaveInfo> GetSaveInfosByMapName(string mapName)
		{
			List<SaveInfo> result = new List<SaveInfo>();
			if (!string.IsNullOrEmpty(mapName))
			{
				foreach (SaveInfo s in _saves)
				{
					if (string.Compare(s.MapName, mapName, true) == 0)
					{
						result.Add(s);
					}
				}
			}
			return result;
		}
		#endregion Methods
		#region Методы взаимодействия с игрой и UI
		/// <summary>
		/// Writes a world save for the current map under fileName, or under a new random name when
		/// fileName is empty, and returns its full path. Returns string.Empty when there is no map,
		/// the map has no name, WorldSave reports failure or an exception occurs. Entries already
		/// using fileName are removed first, along with their files.
		/// </summary>
		public string SaveGame(string fileName)
		{
			if (GameMap.Instance != null)
			{
				string mapName = GameMap.Instance.Name;
				if (!string.IsNullOrEmpty(mapName))
				{
					if (!string.IsNullOrEmpty(fileName))
					{
						int i = _saves.Count;
						// Walks backwards so RemoveAt doesn't shift entries not yet checked.
						while (i-- > 0)
						{
							if (string.Compare(_saves[i].SaveFile, fileName, true) == 0)
							{
								if (File.Exists(_saves[i].SaveFileFullPath))
								{
									File.Delete(_saves[i].SaveFileFullPath);
								}
								if (!string.IsNullOrEmpty(_saves[i].PreviewFile))
								{
									if (File.Exists(_saves[i].PreviewFileFullPath))
									{
										File.Delete(_saves[i].PreviewFileFullPath);
									}
								}
								_saves.RemoveAt(i);
							}
						}
					}
					SaveInfo si = new SaveInfo(this, mapName);
					if (string.IsNullOrEmpty(fileName))
					{
						fileName = GetNewSaveFileName();
					}
					try
					{
						si.SaveFile = fileName;

						// On a false result the entry is never added to the list, and the method
						// ends by returning string.Empty.
						if (!GameEngineApp.Instance.WorldSave(si.SaveFileFullPath))
						{
							si.SaveFile = string.Empty;
						}
						else
						{
							si.MapFile = GameMap.Instance.SourceMapVirtualFileName;
							si.LevelName = GameMap.Instance.Name;
							// Timestamp as hours:minutes:seconds, then month.day.year.
							si.LevelInfo = DateTime.Now.ToString("HH:mm:ss, MM.dd.yyyy");
							si.ProgressTime = GameMap.Instance.Time;
							si.ProgressCurrent = GameMap.Instance.ProgressCurrent;
							si.ProgressTotal = GameMap.Instance.ProgressTotal;
							_saves.Add(si);
							SaveProfile();
							return si.SaveFileFullPath;
						}
					}
					catch
					{
						// Removes the save and preview files if they exist and clears their names,
						// for an entry that was never added to the list.
						if (!string.IsNullOrEmpty(si.SaveFile))
						{
							if (File.Exists(si.SaveFileFullPath))
							{
								File.Delete(si.SaveFileFullPath);
							}
							si.SaveFile = string.Empty;
						}
						if (!string.IsNullOrEmpty(si.PreviewFile))
						{
							if (File.Exists(si.PreviewFileFullPath))
							{
								File.Delete(si.PreviewFileFullPath);
							}
							si.PreviewFile = string.Empty;
						}
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Records a statistics entry for the current map with no save file, replacing earlier
		/// statistics entries for that map name. Returns the entry, or null when there is no map or
		/// it has no name. Kubok and Medal hold image file names picked from the map's Time and
		/// HelpUsed.
		/// </summary>
		public SaveInfo SaveGame()
		{
			if (GameMap.Instance != null)
			{
				string mapName = GameMap.Instance.Name;
				if (!string.IsNullOrEmpty(mapName))
				{
					int i = _saves.Count;
					while (i-- > 0)
					{
						if ((string.IsNullOrEmpty(_saves[i].SaveFile)) && (string.Compare(_saves[i].MapName, mapName, true) == 0))
						{
							_saves.RemoveAt(i);
						}
					}
					SaveInfo si = new SaveInfo(this, mapName);
					si.MapFile = GameMap.Instance.SourceMapVirtualFileName;
					si.LevelName = GameMap.Instance.Name;
					si.LevelInfo = DateTime.Now.ToString("HH:mm:ss, MM.dd.yyyy");
					si.ProgressTime = GameMap.Instance.Time;
					si.ProgressCurrent = GameMap.Instance.ProgressCurrent;
					si.ProgressTotal = GameMap.Instance.ProgressTotal;
					// Time below 1200 gives gold, below 1800 silver, otherwise bronze; e.g. 1500
					// gives Kybok-Silver.png.
					if (GameMap.Instance.Time < 1200)
					{
						si.Kubok = "Kybok-Gold.png";
					}
					else
					{
						if (GameMap.Instance.Time < 1800)
						{
							si.Kubok = "Kybok-Silver.png";
						}
						else
						{
							si.Kubok = "Kybok-Bronze.png";
						}
					}
					// HelpUsed below 5 gives gold, 5 to 9 silver, 10 or more bronze; e.g. 5 gives
					// Medal-Silver.png.
					if (GameMap.Instance.HelpUsed < 5)
					{
						si.Medal = "Medal-Gold.png";
					}
					else
					{
						if (GameMap.Instance.HelpUsed < 10)
						{
							si.Medal = "Medal-Silver.png";
						}
						else
						{
							si.Medal = "Medal-Bronze.png";
						}
					}

					_saves.Add(si);
					SaveProfile();
					return si;

				}
			}
			return null;
		}
		#endregion Методы взаимодействия с игрой и UI
	}

	/// <summary>
	/// Process-wide registry of profiles, created lazily on first Instance access; its construction
	/// scans UserProfilesRootPath and picks the current profile.
	/// </summary>
	public class HOUserProfileManager
	{
		private static HOUserProfileManager _instance = null;

		private static bool generatePreview = true;

		public static HOUserProfileManager Instance
		{
			get 
			{
				if (_instance == null)
				{
					_instance = new HOUserProfileManager();
				}
				return _instance; 
			}
		}

		[Config("User", "generatePreview")]
		public static bool GeneratePreview
		{
			get
			{
				return generatePreview;
			}
			set
			{
				generatePreview = value;
			}
		}
		/// <summary>
		/// The getter gives the current profile's name or an empty string. The setter switches the
		/// current profile by name and does nothing for unknown names.
		/// </summary>
		[Config("User", "CurrentUserName")]
		public static string CurrentUserName
		{
			get 
			{
				if (Instance.CurentUserProfile != null)
				{
					return Instance.CurentUserProfile.Name;
				}
				return string.Empty;
			}
			set
			{
				Instance.SetCurrentUserProfile(value);
			}
		}

		/// <summary>
		/// Trims the name and looks it up ignoring case; null when the name is empty or not found.
		/// </summary>
		public HOUserProfile GetUserProfile(string a_userName)
		{
			HOUserProfile result = null;
			if (!string.IsNullOrEmpty(a_userName)) a_userName = a_userName.Trim();
			if (!string.IsNullOrEmpty(a_userName))
			{
				_userProfiles.TryGetValue(a_userName, out result);
			}
			return result;
		}

		/// <summary>
		/// Makes the named profile current, clearing and saving the old profile's flag before
		/// setting and saving the new one's. Returns false for an empty or unknown name, or for one
		/// that is already current.
		/// </summary>
		public bool SetCurrentUserProfile(string a_userName)
		{
			if (!string.IsNullOrEmpty(a_userName)) a_userName = a_userName.Trim();
			if (!string.IsNullOrEmpty(a_userName))
			{
				HOUserProfile up = null;
				if (_userProfiles.TryGetValue(a_userName, out up))
				{
					if (_currentUserProfile != up)
					{
						if (up != null)
						{
							if (_currentUserProfile != null)
							{
								_currentUserProfile.Current = false;
								_currentUserProfile.SaveProfile();
							}
							up.Current = true;
							up.SaveProfile();
							_currentUserProfile = up; 
							return true;
						}
					}
				}
			}
			return false;
		}
		public HOUserProfile CurentUserProfile
		{
			get { return _currentUserProfile; }
		}
		/// <summary>
		/// Empties only the name lookup; the current profile reference and the files on disk stay.
		/// </summary>
		public void Clear()
		{
			_userProfiles.Clear();
		}

		/// <summary>
		/// Returns an existing profile of that name instead of creating a duplicate. The profile
		/// becomes current, and the flag moves to it from the previous profile on disk too.
		/// </summary>
		public HOUserProfile CreateUserProfile(string a_userName)
		{
			HOUserProfile result = null;
			if (!string.IsNullOrEmpty(a_userName)) a_userName = a_userName.Trim();
			if (!string.IsNullOrEmpty(a_userName))
			{
				result = GetUserProfile(a_userName);

				if (result == null)
				{
					result = HOUserProfile.CreateUserProfile(UserProfilesRootPath, a_userName);
					if (result != null)
					{
						_userProfiles[a_userName] = result;
					}
				}
				if (result != null)
				{
					SetCurrentUserProfile(a_userName);
				}
			}
			return result;
		}

		/// <summary>
		/// Names differing only in case count as the same and are refused. The dictionary keys
		/// change only after the profile saves; if it cannot save, the old name stays.
		/// </summary>
		public bool ChangeUserName(string a_oldName, string a_newName)
		{
			try
			{
				if (!string.IsNullOrEmpty(a_oldName)) a_oldName = a_oldName.Trim();
				if (!string.IsNullOrEmpty(a_newName)) a_newName = a_newName.Trim();
				if (!string.IsNullOrEmpty(a_oldName) && !string.IsNullOrEmpty(a_newName) && string.Compare(a_oldName, a_newName, true) != 0)
				{
					HOUserProfile up = null;
					if (_userProfiles.TryGetValue(a_oldName, out up))
					{
						// ContainsKey ignores case under the dictionary's comparer, so a name
						// already used by another profile, in any case, is refused.
						if (!_userProfiles.ContainsKey(a_newName))
						{
							up.Name = a_newName;
							if (up.SaveProfile())
							{
								if (_userProfiles.Remove(a_oldName))
								{
									_userProfiles[a_newName] = up;
								}

								return true;
							}
							up.Name = a_oldName;
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Deletes the profile's directory with all its files and drops the profile from the
		/// lookup. Also returns true when the name is empty or unknown; only an exception gives
		/// false.
		/// </summary>
		public bool DeleteUserProfile(string a_userName)
		{
			try
			{
				if (!string.IsNullOrEmpty(a_userName)) a_userName = a_userName.Trim();
				if (!string.IsNullOrEmpty(a_userName))
				{
					HOUserProfile up = null;
					if (_userProfiles.TryGetValue(a_userName, out up))
					{
						if (Directory.Exists(up.DirectoryPath))
						{
							Directory.Delete(up.DirectoryPath, true);
						}
						up = _userProfiles[a_userName];
						_userProfiles.Remove(a_userName);
						// If the deleted profile was current, the first remaining profile in
						// dictionary order becomes current in memory, or none if no profiles
						// remain.
						if (_currentUserProfile == up)
						{
							_currentUserProfile = null;
							foreach (string str in _userProfiles.Keys)
							{
								_currentUserProfile = _userProfiles[str];
								break;
							}
						}
					}
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

		public void ResetUserProfile(string a_userName)
		{
			if (!string.IsNullOrEmpty(a_userName)) a_userName = a_userName.Trim();
			if (!string.IsNullOrEmpty(a_userName))
			{
				HOUserProfile up = null;
				if (_userProfiles.TryGetValue(a_userName, out up))
				{
					up.Reset();
				}
			}
		}

		/// <summary>
		/// Ensures a UserProfiles folder exists under the engine's user directory; if that throws,
		/// a UserProfiles folder under the system temp path is used instead.
		/// </summary>
		public static string UserProfilesRootPath
		{
			get
			{
				string result = string.Empty;
				try
				{
					result = Path.Combine(VirtualFileSystem.UserDirectoryPath, "UserProfiles");
					if (!Directory.Exists(result))
					{
						Directory.CreateDirectory(result);
					}
				}
				catch
				{
					result = Path.Combine(Path.GetTempPath(), "UserProfiles");
					if (!Directory.Exists(result))
					{
						Directory.CreateDirectory(result);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Profile names sorted with the default string comparison, returned as a new list on each
		/// call.
		/// </summary>
		public List<string> UserProfiles
		{
			get
			{
				List<string> result = new List<string>(_userProfiles.Count);
				result.AddRange(_userProfiles.Keys);
				result.Sort();
				return result;
			}
		}

		/// <summary>
		/// Profiles keyed by display name, compared ignoring case under the current culture.
		/// </summary>
		private Dictionary<string, HOUserProfile> _userProfiles = new Dictionary<string, HOUserProfile>(StringComparer.CurrentCultureIgnoreCase);
		private HOUserProfile _currentUserProfile = null;

		protected HOUserProfileManager()
		{
			InitUserProfiles();
		}

		/// <summary>
		/// Reloads the lookup from disk. Each subdirectory that loads as a profile with a non-empty
		/// name is added, a later one replacing an earlier one of the same name, and the last
		/// profile flagged current becomes current. Any exception stops the scan and keeps what was
		/// loaded so far.
		/// </summary>
		protected void InitUserProfiles()
		{
			try
			{
				Clear();
				string rootPath = UserProfilesRootPath;
				if (!string.IsNullOrEmpty(rootPath))
				{
					DirectoryInfo di = new DirectoryInfo(rootPath);
					DirectoryInfo[] subDirectories = di.GetDirectories();
					if (subDirectories != null)
					{
						HOUserProfile up = null;
						foreach (DirectoryInfo d in subDirectories)
						{
							up = HOUserProfile.GetUserProfile(d.FullName);
							if (up != null)
							{
								if (!string.IsNullOrEmpty(up.Name))
								{
									_userProfiles[up.Name] = up;
									if (up.Current) _currentUserProfile = up;
								}
							}
						}
						// When no profile is flagged current, the last profile read is used.
						if (_currentUserProfile == null)
							foreach (HOUserProfile p in _userProfiles.Values) _currentUserProfile = p;
					}
				}
			}
			catch
			{
			}
		}

	}



}
