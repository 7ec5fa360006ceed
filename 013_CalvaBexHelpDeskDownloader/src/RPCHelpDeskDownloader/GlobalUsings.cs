// Joins the downloader to LordeFen.IniFile of part 002 (compiled into this program unchanged):
// the downloader names IniFile bare, and 002's files name App and Log bare, meaning this program's App and Log.
global using IniFile = LordeFen.IniFile;
global using App = RPCDownloader.App;
global using Log = RPCDownloader.Log;
