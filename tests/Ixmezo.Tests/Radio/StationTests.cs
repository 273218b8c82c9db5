using System;
using System.Collections.Generic;
using System.Linq;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Xunit;
using static Ixmezo.Tests.Radio.RadioClient;

namespace Ixmezo.Tests.Radio
{
    public class StationTests
    {
        [Fact]
        public void GenreCategoriesComeWithTheirStations()
        {
            SignIn();
            List<Category> categories = Ok<IEnumerable<Category>>(cb => Model.StationGetGenreStations(cb)).ToList();

            Assert.NotEmpty(categories);
            Assert.All(categories, c => Assert.False(string.IsNullOrEmpty(c.CategoryName)));
            Assert.All(categories.SelectMany(c => c.Stations), s => Assert.False(string.IsNullOrEmpty(s.StationToken + s.Name + s.ArtUrl)));
        }

        [Fact]
        public void StationListInBothOrdersAndOneStationByItsToken()
        {
            SignIn();
            List<Station> created = GenreStations().Take(2)
                .Select(g => Ok<Station>(cb => Model.StationCreateStationUsingMusicToken(g.StationToken, cb))).ToList();

            List<Station> byDate = Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb)).Where(s => !s.IsQuickMix).ToList();
            List<Station> byName = Ok<IEnumerable<Station>>(cb => Model.UserGetStationList(cb, "stationName", "asc")).Where(s => !s.IsQuickMix).ToList();

            Assert.Equal(created.Select(s => s.StationToken).Reverse(), byDate.Select(s => s.StationToken));
            Assert.Equal(byDate.Select(s => s.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase), byName.Select(s => s.Name));
            Assert.Equal(created[0].Name, Ok<Station>(cb => Model.StationGetStation(created[0].StationToken, cb)).Name);
            Assert.Equal(ErrorCode.StationDoesNotExist, Refused<Station>(cb => Model.StationGetStation("S0", cb)));
        }

        internal static IEnumerable<CategoryStation> GenreStations()
        {
            return Ok<IEnumerable<Category>>(cb => Model.StationGetGenreStations(cb)).SelectMany(c => c.Stations);
        }
    }
}
