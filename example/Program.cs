/*
 * Builds the database from the drive root named by the first argument and writes it out, printing
 * each progress step as a percent and a state, then prints the counts of folders, files, playlists
 * and songs.
 */
using System;
using System.IO;
using System.ComponentModel;
using GatewayDataBase;

HierarchyBuilder builder = new HierarchyBuilder(new DirectoryInfo(args[0]));
builder.ProgressChanged += Print;
DataBase db = builder.BuildDataBase();

DataBaseWriter writer = new DataBaseWriter(db);
writer.ProgressChanged += Print;
writer.Write();

Console.WriteLine("GW_DBA.BIN: " + db.Directories.Count + " folders, " + db.Files.Count + " files, " + db.Playlists.Count + " playlists, " + db.Songs.Count + " songs");

static void Print(object sender, ProgressChangedEventArgs e) {
  Console.WriteLine(e.ProgressPercentage + "% " + e.UserState);
}
