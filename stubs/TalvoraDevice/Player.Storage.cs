// Stand-in for the player device: its disks and the USB stick plugged into it (settings.json:
// disks, usb). A disk's used space is its system part plus the library's songs in its folder;
// formatting a disk deletes its songs; copying the USB stick adds its songs and their albums to
// the library, in USB/ of the first disk's folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalvoraDevice
{
    public sealed partial class Player
    {
        private const string UsbFolder = "USB";

        [Request("storage.info")]
        private object StorageInfo(Session session, JObject p)
        {
            lock (Gate)
            {
                return new
                {
                    disks = SettingsFile["disks"].Select(disk =>
                    {
                        var used = (long)disk["systemSpace"] + SongsIn((string)disk["folder"]).Sum(s => s.Size);
                        return new
                        {
                            name = (string)disk["name"],
                            status = (string)disk["status"],
                            usedSpace = used,
                            freeSpace = (long)disk["totalSpace"] - (long)disk["reservedSpace"] - used,
                            reservedSpace = (long)disk["reservedSpace"],
                            totalSpace = (long)disk["totalSpace"],
                            format = new { available = (bool)disk["formattable"] },
                        };
                    }).ToList(),
                    usb = (string)SettingsFile["usb"]["status"],
                };
            }
        }

        [Request("storage.format")]
        private object StorageFormat(Session session, JObject p)
        {
            lock (Gate)
            {
                var disk = SettingsFile["disks"].FirstOrDefault(d => (string)d["name"] == (string)p["name"])
                    ?? throw new DeviceException($"no disk {p["name"]}");
                if (!(bool)disk["formattable"])
                    throw new DeviceException($"{disk["name"]} can't be formatted");
                foreach (var song in SongsIn((string)disk["folder"]).ToList())
                    Songs.Remove(song);
                LibraryChanged();
            }
            Console.WriteLine($"{Options.Name} formatted {p["name"]}");
            return null;
        }

        [Request("storage.copyUsb")]
        private object StorageCopyUsb(Session session, JObject p)
        {
            lock (Gate)
            {
                var usb = SettingsFile["usb"];
                if ((string)usb["status"] != "Available")
                    throw new DeviceException("no USB stick to read");
                var albums = usb["albums"].ToObject<List<LibraryAlbum>>();
                var folder = (string)SettingsFile["disks"][0]["folder"];
                foreach (var song in usb["songs"].ToObject<List<LibrarySong>>())
                    AddSongCopy(song, albums.FirstOrDefault(a => a.Id == song.Album), $"{folder}/{UsbFolder}/{song.Path}");
                LibraryChanged();
            }
            return null;
        }

        /// <summary>The library's songs in this folder or below it; call under Gate.</summary>
        private IEnumerable<LibrarySong> SongsIn(string folder) =>
            Songs.Where(s => s.Path.StartsWith(folder + "/", StringComparison.Ordinal));

        /// <summary>
        /// Adds a copy of the song at this path to the library, on the library's album of the same
        /// title and artist (added if missing); a song already at that path is replaced. Call under Gate.
        /// </summary>
        private void AddSongCopy(LibrarySong song, LibraryAlbum album, string path)
        {
            Songs.RemoveAll(s => s.Path == path);
            var libraryAlbum = album == null ? null : Albums.FirstOrDefault(a => a.Title == album.Title && a.Artist == album.Artist);
            if (album != null && libraryAlbum == null)
            {
                libraryAlbum = JsonConvert.DeserializeObject<LibraryAlbum>(JsonConvert.SerializeObject(album));
                libraryAlbum.Id = Albums.Select(a => a.Id).DefaultIfEmpty().Max() + 1;
                Albums.Add(libraryAlbum);
            }
            var copy = JsonConvert.DeserializeObject<LibrarySong>(JsonConvert.SerializeObject(song));
            copy.Id = Songs.Select(s => s.Id).DefaultIfEmpty().Max() + 1;
            copy.Album = libraryAlbum?.Id ?? 0;
            copy.Path = path;
            copy.AddedDaysAgo = 0;
            copy.Added = DateTime.Today;
            copy.Rating = 0;
            Songs.Add(copy);
        }
    }
}
