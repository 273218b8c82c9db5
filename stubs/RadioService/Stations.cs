// Stands in for the radio web service's station, playlist, feedback, search and autocomplete methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace RadioService
{
    public static partial class Server
    {
        private const int PlaylistLength = 4;
        private const int TracksBetweenAds = 3;

        private static string ArtUrl(string token)
        {
            return "http://localhost/art/" + token + ".png";
        }

        private static Artist ArtistOf(string token)
        {
            return Music.Artists.FirstOrDefault(a => a.Token == token);
        }

        private static Song SongOf(string token)
        {
            return Music.Songs.FirstOrDefault(s => s.Token == token);
        }

        private static GenreStation GenreStationOf(string token)
        {
            return Music.Genres.SelectMany(g => g.Stations).FirstOrDefault(s => s.Token == token);
        }

        /// <summary>The user's own station with this token (1006 otherwise).</summary>
        private static Station OwnStation(User user, string token)
        {
            if (token == null || !Stations.TryGetValue(token, out var station) || station.Owner != user)
            {
                throw new ApiException(StationDoesNotExist, "Station does not exist");
            }

            return station;
        }

        /// <summary>A track or ad token handed to this user (the given code otherwise).</summary>
        private static Play PlayOf(User user, string token, int code)
        {
            if (token == null || !Plays.TryGetValue(token, out var play) || play.User != user)
            {
                throw new ApiException(code, "Invalid token");
            }

            return play;
        }

        /// <summary>The genre names of a station's seeds.</summary>
        private static IEnumerable<string> GenresOf(Station station)
        {
            var seeds = station.IsQuickMix ? QuickMixStations(station.Owner).SelectMany(s => s.Seeds) : station.Seeds;
            return seeds.Select(seed =>
                seed.StartsWith("G") ? Music.Genres.FirstOrDefault(g => g.Stations.Any(s => s.Token == seed))?.Name
                : ArtistOf(seed.StartsWith("S") ? SongOf(seed)?.Artist : seed)?.Genre).Where(g => g != null).Distinct();
        }

        private static IEnumerable<Station> QuickMixStations(User user)
        {
            var own = Stations.Values.Where(s => s.Owner == user && !s.IsQuickMix).ToList();
            return user.QuickMix.Count == 0 ? own : own.Where(s => user.QuickMix.Contains(s.Token));
        }

        private static JObject StationJson(Station station, bool art, bool genre)
        {
            var json = new JObject
            {
                ["stationId"] = station.Token,
                ["stationToken"] = station.Token,
                ["stationName"] = station.Name,
                ["isQuickMix"] = station.IsQuickMix,
                ["isShared"] = station.IsShared,
                ["allowAddMusic"] = !station.IsQuickMix,
                ["allowRename"] = !station.IsQuickMix,
                ["allowDelete"] = !station.IsQuickMix,
            };
            if (art)
            {
                json["artUrl"] = ArtUrl(station.Token);
            }

            if (genre)
            {
                json["genre"] = new JArray(GenresOf(station));
            }

            return json;
        }

        private static JToken GetStationList(Call call)
        {
            var user = call.User();
            var stations = Stations.Values.Where(s => s.Owner == user);
            stations = call.Text("sortField") == "stationName"
                ? stations.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
                : stations.OrderBy(s => s.Created).ThenBy(s => long.Parse(s.Token));
            if (call.Text("sortOrder") == "desc")
            {
                stations = stations.Reverse();
            }

            var art = call.Flag("includeStationArtUrl");
            var genre = call.Flag("includeStationGenre");
            return new JObject { ["stations"] = new JArray(stations.Select(s => StationJson(s, art, genre))) };
        }

        private static JToken GetStation(Call call)
        {
            var station = OwnStation(call.User(), call.Text("stationToken"));
            return StationJson(station, true, true);
        }

        private static JToken GetGenreStations(Call call)
        {
            call.User();
            return new JObject
            {
                ["categories"] = new JArray(Music.Genres.Select(g => new JObject
                {
                    ["categoryName"] = g.Name,
                    ["stations"] = new JArray(g.Stations.Select(s => new JObject
                    {
                        ["stationToken"] = s.Token,
                        ["stationId"] = s.Token,
                        ["stationName"] = s.Name,
                        ["artUrl"] = ArtUrl(s.Token),
                    })),
                })),
            };
        }

        /// <summary>The songs a seed leads to: an artist's songs, a song and its artist's others, a genre station's artists' songs.</summary>
        private static IEnumerable<Song> SongsOf(string seed)
        {
            if (seed.StartsWith("S"))
            {
                var song = SongOf(seed);
                return song == null ? Enumerable.Empty<Song>() : new[] { song }.Concat(Music.Songs.Where(s => s.Artist == song.Artist && s != song));
            }

            var artists = seed.StartsWith("G") ? GenreStationOf(seed)?.Artists ?? new List<string>() : new List<string> { seed };
            return Music.Songs.Where(s => artists.Contains(s.Artist));
        }

        private static JToken GetPlaylist(Call call)
        {
            var user = call.User();
            var station = OwnStation(user, call.Text("stationToken"));
            // forcing can only switch the filter on (kids corner); false leaves the user's setting
            var filter = call.Flag("forceExplicitContentFilterEnabled") || user.ExplicitContentFilter;
            var sources = station.IsQuickMix ? QuickMixStations(user) : new[] { station };
            var candidates = new List<(Song Song, Station Station, string Seed)>();
            foreach (var source in sources)
            {
                foreach (var seed in source.Seeds)
                {
                    foreach (var song in SongsOf(seed))
                    {
                        var disliked = Feedbacks.Any(f => f.StationToken == source.Token && f.SongToken == song.Token && !f.IsPositive);
                        var asleep = Sleeps.Any(s => s.UserId == user.UserId && s.SongToken == song.Token && s.Until > DateTime.UtcNow);
                        if (!disliked && !asleep && !(filter && song.Explicit) && !candidates.Any(c => c.Song == song))
                        {
                            candidates.Add((song, source, seed));
                        }
                    }
                }
            }

            // least played on this station first, then the ones thumbed up
            var chosen = candidates
                .OrderBy(c => station.Played.GetValueOrDefault(c.Song.Token))
                .ThenBy(c => Feedbacks.Any(f => f.StationToken == c.Station.Token && f.SongToken == c.Song.Token && f.IsPositive) ? 0 : 1)
                .Take(PlaylistLength).ToList();
            var items = new JArray();
            foreach (var (song, source, seed) in chosen)
            {
                station.Played[song.Token] = station.Played.GetValueOrDefault(song.Token) + 1;
                var play = new Play { Token = NextId("T"), User = user, Song = song, StationToken = source.Token, Seed = seed };
                Plays[play.Token] = play;
                var artist = ArtistOf(song.Artist);
                var liked = Feedbacks.Any(f => f.StationToken == source.Token && f.SongToken == song.Token && f.IsPositive);
                var track = new JObject
                {
                    ["trackToken"] = play.Token,
                    ["songName"] = song.Title,
                    ["artistName"] = artist.Name,
                    ["albumName"] = song.Album,
                    ["albumArtUrl"] = ArtUrl(song.Token),
                    ["allowFeedback"] = true,
                    ["songRating"] = liked ? 1 : 0,
                    ["trackLength"] = song.Seconds,
                    ["shareUrl"] = "http://localhost/share/" + play.Token,
                };
                AddAudio(track, play.Token);
                items.Add(track);
                if (++user.TracksSinceAd >= TracksBetweenAds && Music.Ads.Count > 0)
                {
                    user.TracksSinceAd = 0;
                    var ad = new Play { Token = NextId("A"), User = user, Ad = Music.Ads[Plays.Values.Count(p => p.Ad != null) % Music.Ads.Count], StationToken = station.Token };
                    Plays[ad.Token] = ad;
                    items.Add(new JObject { ["adToken"] = ad.Token });
                }
            }

            return new JObject { ["items"] = items };
        }

        /// <summary>The three audio qualities of a track or ad, served by this service.</summary>
        private static void AddAudio(JObject json, string token)
        {
            var map = new JObject();
            foreach (var quality in AudioQualities)
            {
                map[quality.Key] = new JObject { ["audioUrl"] = "http://localhost/audio/" + token + "/" + quality.Key + ".wav" };
            }

            json["audioUrlMap"] = map;
        }

        private static JToken GetAdMetadata(Call call)
        {
            var play = PlayOf(call.User(), call.Text("adToken"), InvalidAdToken);
            if (play.Ad == null)
            {
                throw new ApiException(InvalidAdToken, "Invalid ad token");
            }

            var json = new JObject
            {
                ["title"] = play.Ad.Title,
                ["companyName"] = play.Ad.Company,
                ["clickThroughUrl"] = play.Ad.ClickThroughUrl,
                ["imageUrl"] = ArtUrl(play.Token),
                ["trackLength"] = play.Ad.Seconds,
            };
            AddAudio(json, play.Token);
            return json;
        }

        private static Play SongPlay(Call call, out User user)
        {
            user = call.User();
            var play = PlayOf(user, call.Text("trackToken"), ParameterValueInvalid);
            if (play.Song == null)
            {
                throw new ApiException(ParameterValueInvalid, "Invalid track token");
            }

            return play;
        }

        private static JToken AddFeedback(Call call)
        {
            var play = SongPlay(call, out var user);
            OwnStation(user, play.StationToken);
            Feedbacks.RemoveAll(f => f.StationToken == play.StationToken && f.SongToken == play.Song.Token);
            var feedback = new Feedback { UserId = user.UserId, StationToken = play.StationToken, SongToken = play.Song.Token, IsPositive = call.Flag("isPositive") };
            Feedbacks.Add(feedback);
            return new JObject { ["songName"] = play.Song.Title, ["artistName"] = ArtistOf(play.Song.Artist).Name, ["isPositive"] = feedback.IsPositive };
        }

        private static JToken SleepSong(Call call)
        {
            var play = SongPlay(call, out var user);
            Sleeps.Add(new Sleep { UserId = user.UserId, SongToken = play.Song.Token, Until = DateTime.UtcNow.AddDays(30) });
            return null;
        }

        private static JToken AddSongBookmark(Call call)
        {
            var play = SongPlay(call, out var user);
            if (!Bookmarks.Any(b => b.UserId == user.UserId && b.SongToken == play.Song.Token))
            {
                Bookmarks.Add(new Bookmark { UserId = user.UserId, SongToken = play.Song.Token });
            }

            return new JObject { ["songName"] = play.Song.Title, ["artistName"] = ArtistOf(play.Song.Artist).Name };
        }

        private static JToken ExplainTrack(Call call)
        {
            var play = SongPlay(call, out var user);
            var artist = ArtistOf(play.Song.Artist);
            var explanations = new JArray
            {
                new JObject { ["focusTraitId"] = artist.Genre.Replace(" ", string.Empty), ["focusTraitName"] = artist.Genre + " music" },
            };
            // a song station's seed song plays as itself, not as one similar to it
            if (play.Seed != play.Song.Token)
            {
                explanations.Add(new JObject { ["focusTraitId"] = play.Seed, ["focusTraitName"] = "similar to " + SeedName(play.Seed) });
            }

            if (play.Song.Explicit)
            {
                explanations.Add(new JObject { ["focusTraitId"] = "explicit", ["focusTraitName"] = "explicit lyrics" });
            }

            return new JObject { ["explanations"] = explanations };
        }

        private static string SeedName(string seed)
        {
            return seed.StartsWith("S") ? SongOf(seed)?.Title : seed.StartsWith("G") ? GenreStationOf(seed)?.Name : ArtistOf(seed)?.Name;
        }

        private static JToken CreateStation(Call call)
        {
            var user = call.User();
            var station = new Station { Owner = user, Created = DateTime.UtcNow };
            var musicToken = call.Text("musicToken");
            var trackToken = call.Text("trackToken");
            var stationToken = call.Text("stationToken");
            if (!string.IsNullOrEmpty(musicToken))
            {
                if (SeedName(musicToken) == null)
                {
                    throw new ApiException(ParameterValueInvalid, "Invalid music token");
                }

                station.Seeds.Add(musicToken);
            }
            else if (!string.IsNullOrEmpty(trackToken))
            {
                var play = PlayOf(user, trackToken, ParameterValueInvalid);
                var type = call.Text("musicType");
                if (play.Song == null || (type != "song" && type != "artist"))
                {
                    throw new ApiException(ParameterValueInvalid, "Invalid track token or music type");
                }

                station.Seeds.Add(type == "song" ? play.Song.Token : play.Song.Artist);
            }
            else if (!string.IsNullOrEmpty(stationToken))
            {
                if (!Stations.TryGetValue(stationToken, out var shared) || shared.IsQuickMix)
                {
                    throw new ApiException(StationDoesNotExist, "Station does not exist");
                }

                station.Seeds.AddRange(shared.Seeds);
                station.Name = shared.Name;
                station.IsShared = shared.Owner != user;
            }
            else
            {
                throw new ApiException(ParameterMissing, "Missing musicToken, trackToken or stationToken");
            }

            var first = station.Seeds[0];
            station.Name ??= first.StartsWith("G") ? SeedName(first) : SeedName(first) + " Radio";
            station.Token = NextId(string.Empty);
            Stations[station.Token] = station;
            return StationJson(station, call.Flag("includeStationArtUrl"), true);
        }

        private static JToken DeleteStation(Call call)
        {
            var user = call.User();
            var station = OwnStation(user, call.Text("stationToken"));
            if (station.IsQuickMix)
            {
                throw new ApiException(UserNotAuthorized, "The shuffle station cannot be deleted");
            }

            Stations.Remove(station.Token);
            user.QuickMix.Remove(station.Token);
            return null;
        }

        private static JToken AddMusic(Call call)
        {
            var station = OwnStation(call.User(), call.Text("stationToken"));
            var musicToken = call.Required("musicToken");
            if (station.IsQuickMix)
            {
                throw new ApiException(UserNotAuthorized, "Music cannot be added to the shuffle station");
            }

            if (SeedName(musicToken) == null)
            {
                throw new ApiException(ParameterValueInvalid, "Invalid music token");
            }

            if (!station.Seeds.Contains(musicToken))
            {
                station.Seeds.Add(musicToken);
            }

            return new JObject { ["seedId"] = station.Token + "-" + musicToken, ["musicToken"] = musicToken };
        }

        private static JToken SetQuickMix(Call call)
        {
            var user = call.User();
            var ids = (call.Body["quickMixStationIds"] as JArray)?.Select(t => (string)t).ToList() ?? new List<string>();
            foreach (var id in ids)
            {
                if (OwnStation(user, id).IsQuickMix)
                {
                    throw new ApiException(ParameterValueInvalid, "The shuffle station cannot be in its own set");
                }
            }

            user.QuickMix = ids.Distinct().ToList();
            return null;
        }

        private static JToken ShareStation(Call call)
        {
            var user = call.User();
            var station = OwnStation(user, call.Text("stationId"));
            var emails = (call.Body["emails"] as JArray)?.Select(t => (string)t).ToArray() ?? new string[0];
            if (emails.Length == 0 || emails.Any(e => e == null || e.IndexOf('@') < 1))
            {
                throw new ApiException(InvalidEmailAddress, "Invalid email address");
            }

            // The share is only recorded in Shares for tests to read, and no mail goes to the
            // listed addresses, whereas the service sends the station to them.
            Shares.Add(new Share { UserId = user.UserId, StationToken = station.Token, Emails = emails, Message = call.Text("personalMessage") });
            return null;
        }

        /// <summary>100 for the whole name, 90 for its start, 80 for a word's start, 60 anywhere inside; 0 for no match.</summary>
        private static int Score(string name, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            text = text.Trim();
            var comparison = StringComparison.OrdinalIgnoreCase;
            return string.Equals(name, text, comparison) ? 100
                : name.StartsWith(text, comparison) ? 90
                : name.Split(' ').Any(w => w.StartsWith(text, comparison)) ? 80
                : name.Contains(text, comparison) ? 60 : 0;
        }

        private static JToken Search(Call call)
        {
            call.User();
            var text = call.Text("searchText");
            var near = call.Flag("includeNearMatches");
            Func<int, bool> keep = score => score >= 80 || (near && score > 0);
            var artists = Music.Artists.Select(a => (a, Score(a.Name, text))).Where(x => keep(x.Item2)).OrderByDescending(x => x.Item2).ToList();
            var songs = Music.Songs.Select(s => (s, Score(s.Title, text))).Where(x => keep(x.Item2)).OrderByDescending(x => x.Item2).ToList();
            var stations = call.Flag("includeGenreStations")
                ? Music.Genres.SelectMany(g => g.Stations).Select(s => (s, Score(s.Name, text))).Where(x => keep(x.Item2)).OrderByDescending(x => x.Item2).ToList()
                : new List<(GenreStation, int)>();
            return new JObject
            {
                ["nearMatchesAvailable"] = Music.Artists.Select(a => a.Name).Concat(Music.Songs.Select(s => s.Title)).Any(n => Score(n, text) > 0 && Score(n, text) < 80),
                ["explanation"] = string.Empty,
                ["artists"] = new JArray(artists.Select(x => new JObject
                {
                    ["artistName"] = x.a.Name, ["musicToken"] = x.a.Token, ["likelyMatch"] = x.Item2 >= 90, ["artUrl"] = ArtUrl(x.a.Token), ["score"] = x.Item2,
                })),
                ["songs"] = new JArray(songs.Select(x => new JObject
                {
                    ["songName"] = x.s.Title, ["artistName"] = ArtistOf(x.s.Artist).Name, ["musicToken"] = x.s.Token, ["artUrl"] = ArtUrl(x.s.Token), ["score"] = x.Item2,
                })),
                ["genreStations"] = new JArray(stations.Select(x => new JObject
                {
                    ["stationName"] = x.Item1.Name, ["musicToken"] = x.Item1.Token, ["likelyMatch"] = x.Item2 >= 90,
                    ["artUrl"] = call.Flag("includeStationArtUrl") ? ArtUrl(x.Item1.Token) : null, ["score"] = x.Item2,
                })),
            };
        }

        /// <summary>Text lines: the query, then "token\tname" for artists and genre stations, "token\tartist\ttitle" for songs.</summary>
        private static Reply AutoComplete(HttpRequest request)
        {
            string token = request.Query["auth_token"];
            if (token == null || !UserTokens.ContainsKey(token))
            {
                return new Reply(403, "text/plain", Encoding.UTF8.GetBytes("Invalid auth token"));
            }

            string query = request.Query["query"];
            var lines = new List<string> { query };
            lines.AddRange(Music.Artists.Where(a => Score(a.Name, query) >= 80).Select(a => a.Token + "\t" + a.Name));
            lines.AddRange(Music.Songs.Where(s => Score(s.Title, query) >= 80).Select(s => s.Token + "\t" + ArtistOf(s.Artist).Name + "\t" + s.Title));
            if (request.Query["stations"] == "yes")
            {
                lines.AddRange(Music.Genres.SelectMany(g => g.Stations).Where(s => Score(s.Name, query) >= 80).Select(s => s.Token + "\t" + s.Name));
            }

            return new Reply(200, "text/plain", Encoding.UTF8.GetBytes(string.Join("\n", lines.Take(11))));
        }
    }
}
