/*
 * Runs the first step of an item form, where the user edits a working copy of an item's title and
 * photos before both the copy and the original go to ItemFormSecondPage. The ChoosePhotoButton
 * views in allPhotoButtons hold the photos on screen. Picking photos opens a full-screen
 * PhotoLocationChoice overlay, and DisplayPhotosAsync then fills the empty buttons in layout
 * order. While loadingPhotos is set, new picks and navigation are blocked. On navigation the
 * item's photo list is rebuilt from the buttons, so the buttons, not item.Photos, hold the current
 * photos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemFormFirstPage : ContentPage {
		private Item item;
		private Item originalItem;
		private bool haveShownPreviouslyAddedPhotos = false;
		private bool loadingPhotos = false;

		public ItemFormFirstPage() : this(new Item()) {
		}
		public ItemFormFirstPage(Item itemToEdit) {
			originalItem = itemToEdit;
			item = itemToEdit.Copy(itemToEdit.Title); // don't alter original item (which could be empty if new)
			item.ID = originalItem.ID; // copy item will not copy ID
			InitializeComponent();

			title.SetBackgroundText("");
			title.SetTextSize(Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
			title.SetOnTextChanged((TextChangedEventArgs args) => {
				// Titles over 80 characters are cut to their first 80 with a warning; pasting 95
				// characters keeps 80.
				if (args.NewTextValue.Length > 80) {
					title.SetText(args.NewTextValue.Remove(80));
					DisplayAlert("Warning", "Your title should be no more than 80 characters", "Ok");
				}
			});

			navBar.ConfigureRightButton(async () => {
				if (loadingPhotos) {
					await DisplayAlert("Please wait", "Photos are still being downloaded", "Ok");
					return;
				}

				// update photos
				item.Photos.Clear();
				// Photos are gathered in button order, and buttons whose photo has no local path
				// are skipped, so item.Photos follows the layout order.
				foreach (View v in allPhotoButtons.Children) {
					ChoosePhotoButton choosePhotoButton = v as ChoosePhotoButton;
					if (choosePhotoButton != null && choosePhotoButton.DisplayPhoto != null && choosePhotoButton.DisplayPhoto.LocalPath != null) {
						item.AddPhoto(choosePhotoButton.DisplayPhoto.LocalPath);
					}
					item.Title = title.GetText();
				}
				await Navigation.PushAsync(new ItemFormSecondPage(item, originalItem));
			}, Common.BoothColor, null);
			// A non-null ID marks an item that already exists and is being edited.
			if (item.ID != null)
				navBar.SetMainText("Update item");

			// firstChoosePhotoButton should always be square
			firstChoosePhotoButton.SizeChanged += (sender, e) => {
				firstChoosePhotoButton.HeightRequest = firstChoosePhotoButton.Width;
			};
			addPhotosButton.SetLayoutOptions(LayoutOptions.Center, LayoutOptions.EndAndExpand);
			addPhotosButton.SetText("ADD PHOTOS", Common.BoothColor);
			addPhotosButton.OnClicked += () => {
				if (loadingPhotos)
					return;
				ShowPhotoLocationChoice(async (List<Photo> photos) => {
					await DisplayPhotosAsync(photos);
				});
			};

			// Every button gets the same pick handler, so clicking any button fills the first
			// empty buttons, not necessarily the one clicked.
			for (int i = 0; i < allPhotoButtons.Children.Count; i++) {
				View v = allPhotoButtons.Children[i];
				ChoosePhotoButton choosePhotoButton = v as ChoosePhotoButton;
				if (choosePhotoButton != null) {
					choosePhotoButton.SetOnClicked(() => {
						if (loadingPhotos)
							return;
						ShowPhotoLocationChoice(async (List<Photo> photos) => {
							await DisplayPhotosAsync(photos);
						});
					});
					choosePhotoButton.SetOnDeleted(() => {
						UpdatePhotoCount();
					});
				}
			}

			// The starting count comes from the item itself, because the buttons are empty until
			// OnAppearing loads them; a null Photos list counts as zero.
			FormatPhotoCount(item.Photos?.Count ?? 0);
			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			title.SetPlaceholderText("ex. Carhartt Heavy Duty Work Overalls");
			if (item.Title != null && item.Title.Length > 0) {
				title.SetText(item.Title);
				missingTitleWarning.IsVisible = false;
			} else if (item.ID != null)
				missingTitleWarning.IsVisible = true;
			// The flag limits this to the first appearance, so returning from the second page does
			// not load the same photos into buttons again; the task runs without being awaited.
			if (item.Photos != null && !haveShownPreviouslyAddedPhotos) {
				DisplayPhotosAsync(item.Photos.Where((Photo p) => {
					return p != null;
				}).ToList()).Forget(); // photos were already added (currently editing item)
				haveShownPreviouslyAddedPhotos = true;
			}
		}

		private void ShowPhotoLocationChoice(Action<List<Photo>> onPhotosChosen) {
			PhotoLocationChoice choice = new PhotoLocationChoice();
			choice.SetOnPhotoTaken((List<Photo> photos) => {
				HideView(choice);
				onPhotosChosen(photos);
			}, (string message) => {
				DisplayAlert("Alert", message, "Ok");
			});
			choice.SetOnPhotosChosen((List<Photo> photos) => {
				HideView(choice);
				onPhotosChosen(photos);
			}, (string message) => {
				DisplayAlert("Alert", message, "Ok");
			});
			choice.SetOnCancel(() => {
				HideView(choice);
			});
			// Each outcome, whether photos, a taken photo or a cancel, removes this overlay
			// through HideView.
			outerLayout.Children.Add(choice, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All); // fixed proportional dimensions
		}
		
		/// <summary>
		/// The Contains check makes a second removal of the same overlay do nothing.
		/// </summary>
		private void HideView(View v) {
			if (outerLayout.Children.Contains(v))
				outerLayout.Children.Remove(v);
		}

		private async Task DisplayPhotosAsync(List<Photo> photos) { // only display photos that are not already displayed in choosePhotoButtons
			loadingPhotos = true;
			try {
				int photoIndex = 0;
				foreach (View v in allPhotoButtons.Children) {
					ChoosePhotoButton choosePhotoButton = v as ChoosePhotoButton;
					if (choosePhotoButton != null && choosePhotoButton.DisplayPhoto == null) { // button is empty
						// photoIndex grows for each empty button, even past the photo count. With
						// 3 empty buttons and 5 photos it ends at 3, which is less than 5, so the
						// alert shows and the last two photos are dropped.
						if(photoIndex < photos.Count) {
							await choosePhotoButton.AddPhotoAsync(photos[photoIndex], allPhotoButtons.Children.IndexOf(v) == 0, true, true);
						}
						photoIndex++;
					}
				}
				if(photoIndex < photos.Count) {
					await DisplayAlert("Alert", "You have chosen more photos than you have space for", "Ok");
				}
				UpdatePhotoCount();
			} finally {
				// Reset even if AddPhotoAsync throws, so the page takes photo actions and
				// navigation again.
				loadingPhotos = false;
			}
		}

		/// <summary>
		/// Counts buttons showing any photo, including ones that the right button would skip for
		/// lacking a local path.
		/// </summary>
		private void UpdatePhotoCount() { // should be called after every update to photos array
			int numSavedPhotos = 0;
			foreach (View v in allPhotoButtons.Children) {
				ChoosePhotoButton choosePhotoButton = v as ChoosePhotoButton;
				if (choosePhotoButton != null && choosePhotoButton.DisplayPhoto != null) {
					numSavedPhotos++;
				}
			}
			FormatPhotoCount(numSavedPhotos);
		}

		private void FormatPhotoCount(int num) {
			// The label always shows 15 as the maximum, whatever the number of buttons.
			this.numPhotos.Text = $"Item Photos ({num}/15)";
		}
	}
}
