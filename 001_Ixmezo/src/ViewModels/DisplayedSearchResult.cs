/*
 * A bindable row for a search result list: it copies a search result's fields into
 * change-notifying properties and exposes two commands that are built on first use. Playing
 * creates a station from the music token, reloads the all-stations list, clears the parent's
 * search text and navigates to the now-playing page. Adding variety adds the music to the station
 * named by the station token. Both server calls handle their replies on the dispatcher. On an
 * invalid-auth-token or out-of-sync-time server error, each signs the user in and calls itself
 * again with one fewer retry, while the parent's busy count and IsAdding flag follow each step.
 */
using System;
using System.Windows;
using RalroZa.Exceptions;
using RalroZa.Models;
using Ixmezo.CommandBinding;
using Ixmezo.Resources;
using Ixmezo.Views;

namespace Ixmezo.ViewModels {
	public class DisplayedSearchResult : CanNotifyPropertyChanged {
		private readonly SearchViewModel parent;

		/// <summary>
		/// The placeholder flag only marks a row that stands in for an empty result set;
		/// searchResult is still read for its fields, so it must not be null even then.
		/// </summary>
		public DisplayedSearchResult(SearchViewModel parent, string stationToken, SearchResult searchResult, bool emptyResultSetPlaceholder = false) {
			this.parent = parent;
			StationToken = stationToken;
			IsNoResultsIndicator = emptyResultSetPlaceholder;

			ArtUrl = searchResult.ArtUrl;
			MusicToken = searchResult.MusicToken;
			Name = searchResult.Name;
			Type = searchResult.Type;
		}

		/// <summary>
		/// Read through to the parent on every get, with no change notification of its own, so
		/// bindings are not told when the parent's text changes; null when there is no parent.
		/// </summary>
		public string SearchText {
			get { return parent != null ? parent.SearchText : null; }
		}

		string stationTokenField;
		public string StationToken {
			get {
				return stationTokenField;
			}
			set {
				stationTokenField = value;
				OnPropertyChanged("StationToken");
			}
		}

		string artUrlField;
		public string ArtUrl {
			get {
				return artUrlField;
			}
			set {
				artUrlField = value;
				OnPropertyChanged("ArtUrl");
			}
		}

		string musicTokenField;
		public string MusicToken {
			get {
				return musicTokenField;
			}
			set {
				musicTokenField = value;
				OnPropertyChanged("MusicToken");
			}
		}

		string nameField;
		public string Name {
			get {
				return nameField;
			}
			set {
				nameField = value;
				OnPropertyChanged("Name");
			}
		}

		public bool IsNoResultsIndicator { get; set; }

		System.Windows.Input.ICommand addVarietyCommandField;
		public System.Windows.Input.ICommand AddVarietyCommand {
			get {
				// Created on the first read and cached, so every later read returns the same
				// command instance.
				return addVarietyCommandField ?? (addVarietyCommandField = new DelegateCommand(param => AddVarietyAction()));
			}
		}

		internal void PlayDisplayedStationAction(int retries = 3) {
			// Raised before the call and lowered first thing in the callback, so the busy count
			// stays balanced on both success and failure.
			parent.RunningOperationCount++;
			parent.Model.StationCreateStationUsingMusicToken(MusicToken, (ex, station) =>
				//On the UI thread
				Deployment.Current.Dispatcher.BeginInvoke(() => {
					parent.RunningOperationCount--;
					if (ex == null && station != null) {
						if (App.AllStationsVm != null)
							App.AllStationsVm.Load(station.StationToken);
						parent.SearchText = string.Empty;
						parent.UiOperations.NavigateTo(NowPlaying.Path(station.StationToken, station.Name, station.ArtUrl, false));
					} else {
						// If the user tried to create a station but is not logged in then log the 
						// user in and try again, while retries remain.
						if (retries > 0 && ex is ServerResponseException && (
							(ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken
							|| (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)) {
							parent.RunningOperationCount++;
							// With the default of 3, repeated auth failures give at most four
							// create attempts: retries run 3, 2, 1, 0, and at 0 the error goes to
							// common handling.
							parent.SignInUser(success => {
								Deployment.Current.Dispatcher.BeginInvoke(() => {
									parent.RunningOperationCount--;
									// Once retries run out, a refusal goes to the common error handling.
									PlayDisplayedStationAction(retries - 1);
								});
							}, null);
						} else
							parent.PerformCommonErrorHandling(ex);
					}
				})
			);
		}

		string typeField;
		public string Type {
			get {
				return typeField;
			}
			set {
				typeField = value;
				OnPropertyChanged("Type");
			}
		}

		System.Windows.Input.ICommand playDisplayedStationCommandField;
		public System.Windows.Input.ICommand PlayDisplayedStationCommand {
			get {
				return playDisplayedStationCommandField ?? (playDisplayedStationCommandField = new DelegateCommand(param => PlayDisplayedStationAction()));
			}
		}

		void AddVarietyAction(int retries = 3) {
			// Set before the request and cleared at the end of the reply handler, except when a
			// sign-in retry is started.
			parent.IsAdding = true;
			parent.Model.StationAddMusic(StationToken, MusicToken, (exception, response) => Deployment.Current.Dispatcher.BeginInvoke(() => {
				// On the UI thread, where IsAdding and the busy count are bound.
				if (response != null && !response.IsNullEquivalent()) {
					// A non-null reply with any status other than "ok" shows no message and no
					// error, but still clears IsAdding below.
					if (response.Status == "ok")
						Deployment.Current.Dispatcher.BeginInvoke(() => parent.UiOperations.ShowMessage(AppResources.AddVariety_VarietyAdded));
				} else {
					// If the user tried to add music but is not logged in then log the user in 
					// and retry the addition, while retries remain.
					if (retries > 0 && exception is ServerResponseException && (
						(exception as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken
						|| (exception as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync)) {
						parent.RunningOperationCount++;
						parent.SignInUser(success => {
							Deployment.Current.Dispatcher.BeginInvoke(() => {
								parent.RunningOperationCount--;
								// IsAdding stays set until the retry's reply clears it.
								AddVarietyAction(retries - 1);
							});
						}, null);
						return;
					} else
						parent.PerformCommonErrorHandling(exception);
				}
				// Reached after a success, a non-ok status, or common error handling.
				parent.IsAdding = false;
			}));
		}

	}
}
