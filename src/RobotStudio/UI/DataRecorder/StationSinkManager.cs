/*
 * Keeps one data recorder database sink for the active station. The database is a temporary file;
 * when the sink is created, it is restored from a hidden station document if that document's
 * version matches. When the station saves, the file is copied back into the document if it has
 * changed since the last restore or save. A project change closes the old sink, deletes its file
 * and follows the new station's Saving event. The sink is created lazily through GetCurrentSink or
 * a controller system id change, and session changes mark the station dirty so the next save
 * captures them.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;

namespace RobotStudio.UI.DataRecorder
{
	internal static class StationSinkManager
	{
		private const string _dbSinkFileName = "StationDbSink.sdf";
		private const string _dbSinkId = "RobotStudio.StationSink";
		private static DataRecorderDBSink _currentSink;
		private static Station _stn;
		private static DateTime _lastSaveTimestamp;

		internal static void Initialize()
		{
			Project.ActiveProjectChanged += Project_ActiveProjectChanged;
			ControllerHelper.SystemIdChanged += ControllerHelper_SystemIdChanged;
		}

		internal static DataRecorderDBSink GetCurrentSink(bool create)
		{
			// With create false, a sink is made only if the station holds a stored database
			// document.
			if (_currentSink == null && _stn != null)
				CreateDbSink(_stn, create);
			return _currentSink;
		}

		private static void CreateDbSink(Station stn, bool force)
		{
			try
			{
				// The random prefix gives each creation its own temp file, named
				// "<random>_StationDbSink.sdf".
				string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "_" + _dbSinkFileName);
				// Only a document stamped with the current Version is restored; otherwise a forced
				// call starts an empty database.
				ProjectDocument doc = stn.Documents.FirstOrDefault(d => d.Name == _dbSinkFileName && d.Comment == DataRecorderDBSink.Version);
				if (doc != null)
				{
					File.WriteAllBytes(fileName, doc.GetData());
					// The restored file's write time is remembered so an unchanged database is not
					// copied back on save.
					_lastSaveTimestamp = new FileInfo(fileName).LastWriteTime;
				}
				if (File.Exists(fileName) | force)
				{
					try
					{
						_currentSink = new DataRecorderDBSink(_dbSinkId, fileName, stn.GetDataRecorderSignals());
					}
					catch (SqlCeException ex)
					{
						ApplicationLogger.LogException(ex, false);
						File.Delete(fileName);
						_currentSink = new DataRecorderDBSink(_dbSinkId, fileName, stn.GetDataRecorderSignals());
					}
					_currentSink.DisplayName = Resources.StationDB;
					_currentSink.UIVisible = true;
					Simulator.DataRecorder.Sinks.Add(_currentSink);
				}
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex, true);
			}

			// Session events are hooked whenever a sink exists, so any change to the sessions
			// marks the station dirty.
			if (_currentSink != null)
			{
				_currentSink.SessionAdded += DBSink_SessionAdded;
				_currentSink.SessionRemoved += DBSink_SessionRemoved;
				_currentSink.SessionNameChanged += DBSink_SessionNameChanged;
			}
		}

		private static void Project_ActiveProjectChanged(object sender, EventArgs e)
		{
			if (_stn != null)
			{
				CloseSink();
				_stn.Saving -= _stn_Saving;
			}
			_stn = Station.ActiveStation;
			if (_stn != null)
			{
				_stn.Saving += _stn_Saving;
			}
		}

		private static void _stn_Saving(object sender, SavingProjectEventArgs e)
		{
			if (_currentSink == null)
				return;

			DateTime lastWrite = new FileInfo(_currentSink.FileName).LastWriteTime;
			// An unchanged write time means nothing has been recorded since the last restore or
			// save.
			if (lastWrite == _lastSaveTimestamp)
				return;

			try
			{
				byte[] data;
				// FileShare.ReadWrite lets the file be read while the sink still holds it open.
				using (FileStream fs = File.Open(_currentSink.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					data = new byte[fs.Length];
					fs.Read(data, 0, (int)fs.Length);
				}
				ProjectDocument doc = _stn.Documents.FirstOrDefault(d => d.Name == _dbSinkFileName);
				if (doc != null)
				{
					doc.Comment = DataRecorderDBSink.Version;
					doc.SetData(data);
				}
				else
				{
					doc = new ProjectDocument(_dbSinkFileName, data);
					doc.UIVisible = false;
					// The document is hidden from the user and stored compressed, and the version
					// stamp lets a later load decide whether it can be restored.
					doc.Flags = ProjectDocumentFlags.Compress;
					doc.Comment = DataRecorderDBSink.Version;
					_stn.Documents.Add(doc);
				}
				_lastSaveTimestamp = lastWrite;
			}
			catch (Exception ex)
			{
				ApplicationLogger.LogException(ex, true);
			}
		}

		private static void CloseSink()
		{
			if (_currentSink == null)
				return;

			_currentSink.SessionAdded -= DBSink_SessionAdded;
			_currentSink.SessionRemoved -= DBSink_SessionRemoved;
			_currentSink.SessionNameChanged -= DBSink_SessionNameChanged;

			// Each cleanup step has its own try, so a failing remove or dispose still lets the
			// temp file be deleted and the fields be reset.
			try
			{
				if (_currentSink.DataRecorder.Sinks.Contains(_currentSink.Id))
					_currentSink.DataRecorder.Sinks.Remove(_currentSink);
			}
			catch
			{
			}
			try
			{
				_currentSink.Dispose();
			}
			catch
			{
			}
			try
			{
				File.Delete(_currentSink.FileName);
			}
			catch
			{
			}
			_currentSink = null;
			// The reset timestamp makes the next sink's first save compare against a fresh value.
			_lastSaveTimestamp = DateTime.MinValue;
		}

		private static void ControllerHelper_SystemIdChanged(RsIrc5Controller ctrl, string oldSystemId)
		{
			// The sink may be created here, without forcing, so stored recordings can have the old
			// system id replaced with the new one.
			if (_currentSink == null)
				CreateDbSink(_stn, false);
			if (_currentSink != null)
				_currentSink.DBStuff.UpdateValue(oldSystemId, ctrl.SystemId);
		}

		private static void DBSink_SessionRemoved(object sender, DataRecorderDBSink.SessionRemovedEventArgs e)
		{
			_stn.IsDirty = true;
		}

		private static void DBSink_SessionAdded(object sender, DataRecorderDBSink.SessionAddedEventArgs e)
		{
			_stn.IsDirty = true;
		}

		private static void DBSink_SessionNameChanged(object sender, DataRecorderDBSink.SessionNameChangedEventArgs e)
		{
			_stn.IsDirty = true;
		}
	}
}
