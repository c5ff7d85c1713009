using MessageEditor_WPF.Panes;
using System;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using System.IO;
using FileInterface;


namespace MessageEditor_WPF.Saving
{
	/// <summary>
	/// Tracks the path the current message is saved to and reads and writes message files through
	/// TagReader. OnSaveStateChanged is raised after Save, Save As, Load and New.
	/// </summary>
	public class PvSaveManager
	{
		public event RoutedEventHandler OnSaveStateChanged;
        private void InvokeChangedEvent() {
            if (OnSaveStateChanged != null) {
                OnSaveStateChanged(this, new RoutedEventArgs());
            }
        }

		//properties
		public MainWindow MyParent { get; protected set; }

        //fields
        public string CurrentFullPath { get; protected set; }
        /// <summary>
        /// A path exists only after Save As or a Load that accepted its file. New clears it, so the
        /// next Save goes through Save As.
        /// </summary>
        public bool IsSavable { get { return CurrentFullPath != null; } }
        public bool HasBeenSaved { get; set; } 

        //constructors
        public PvSaveManager(MainWindow MyParent) {
            this.MyParent = MyParent;
        }

        /// <summary>
        /// This function saves the meta-data header of the message
        /// </summary>
        /// <param name="Reader">The tag writer of the output file</param>
        private void SaveMetaDataHeader(TagReader Reader) {

            //save info about the file
            Reader.SaveTagRoot("amfxmeta", true);
            Reader.SaveTag("client", MainWindow.RELEASE_VERSION);
            Reader.SaveTag("type", "Live");
            Reader.SaveTag("version", MainWindow.FILE_VERSION.ToString());
            Reader.SaveTag("vp-compatible", MyParent.IsVirtualPixel.ToString());
            MyParent.MySize.SaveSize(Reader, "size");
            Reader.SaveTagRoot("amfxmeta", false);

        }

        /// <summary>
        /// This function saves the current message shown on the timeline
        /// </summary>
		public void Save() {
            //if we can save to a currently existing source, then we shouldn't bring up the dialog box
            if (IsSavable) {
                FileStream file = null;
                // result stays 0 only when the stream opened. The finally block writes only then,
                // so a file that cannot be created is reported and skipped.
                int result = 0; // 1 = exception occurred
                try {
                    //attempt to create a file
                    file = new FileStream(CurrentFullPath, FileMode.Create);
                }
                catch (Exception ex) {
                    result = 1;
                    MessageBox.Show((Window)MyParent, ex.Message, "ERROR: File Could Not Be Saved", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally {
                    //if there were not exceptions, save the file
                    if (result == 0) {
                       
                        //prepare vars for save
                        TimeLinePane timeline = MyParent.paneTimeline;
                        // TagReader is used here as the writer. The header goes first because Load
                        // accepts frames only after an amfxmeta block that passed the version
                        // check.
                        TagReader Reader = new TagReader(file);

                        //save the file
                        SaveMetaDataHeader(Reader);
                        timeline.SaveToConfigStream(Reader);

                        file.Close();

						// Runs after the file is closed. It removes any packed copy with the same
						// file name from the sign folder so an older copy does not remain beside
						// the new save.
						this.DeletedPackedMessage(CurrentFullPath);

                        // Set before the event is raised so handlers see the saved state.
                        HasBeenSaved = true;
                        InvokeChangedEvent();
                    }

                }

              
            }
            else {
                SaveAs();
            }
	    }

        /// <summary>
        /// This function saves the message to a new filename
        /// </summary>
		public void SaveAs() {
            //browse for file to save
            SaveFileDialog SaveFile = new SaveFileDialog();
            SaveFile.InitialDirectory = MyParent.WorkingDirectory;
            SaveFile.Filter = "PrimeVue Messages (*.amfx)|*.amfx";
            SaveFile.AddExtension = true;
            SaveFile.Title = "Save As...";
            // ShowDialog returns a nullable bool whose Value is false on cancel, so nothing is
            // written.
            if (SaveFile.ShowDialog().Value) {

                FileStream file = null;
                int result = 0; //1 = exception occurred
                try {
                    file = new FileStream(SaveFile.FileName, FileMode.Create);
                }
                catch (Exception ex) {
                    result = 1;
                    MessageBox.Show((Window)MyParent, ex.Message, "ERROR: File Could Not Be Saved", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally {
                    if (result == 0) {

                        //show the loading overlay
                        MyParent.ShowLoadingOverlay("Saving");

                        //get the timeline
                        TimeLinePane timeline = MyParent.paneTimeline;

                        //point to the new file
                        CurrentFullPath = SaveFile.FileName;

                        //create the tagreader
                        TagReader Reader = new TagReader(file);

                        //save the file
                        SaveMetaDataHeader(Reader);
                        timeline.SaveToConfigStream(Reader);

                        file.Close();

						// Uses the newly chosen file name, so the packed copy cleared is the one
						// for the new name.
						this.DeletedPackedMessage(SaveFile.FileName);

                        InvokeChangedEvent();

                        //hide the overlay
                        MyParent.HideLoadingOverlay();

                    }
                }

			}
		}

        /// <summary>
        /// This function brings up a browse dialog and loads a new message from the defined path inside the dialog
        /// </summary>
        public void Load() {
            OpenFileDialog LoadFile = new OpenFileDialog();
            LoadFile.InitialDirectory = MyParent.WorkingDirectory;
            LoadFile.Filter = "PrimeVue Messages (*.amfx)|*.amfx";
            LoadFile.Title = "Open Message";
            if (LoadFile.ShowDialog().Value) {
                Load(LoadFile.FileName);
            }

        }

        /// <summary>
        /// This function attempts to load a file with the given FileName
        /// </summary>
        /// <param name="FileName">The absolute path to the file</param>
		public void Load(string FileName) {
            //show the loading overlay
            MyParent.ShowLoadingOverlay("Loading");

            //try to open the file for reading
            FileStream file = null;
            // A missing or locked file leaves file null. Nothing is read, CurrentFullPath is
            // unchanged, and the overlay is still hidden below.
            try {
                file = new FileStream(FileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception) {
                //Could not find file
            }
            finally {
                // if no exceptions were thrown
                if (file != null) {

                    // canLoad stays false until the header holds a version no newer than
                    // FILE_VERSION. A frames block met before that shows errormessage instead of
                    // loading.
                    bool canLoad = false;
                    string errormessage = "Selected file did not specify version. This means that the file is outdated or corrupted.";

                    //load the file into memory
                    TagReaderDataTypes Reader = new TagReaderDataTypes(new TagReader(file), true);

                    while (Reader.ReadNextTag()) {
                        TagResults result = Reader.Results;
                        if (result.ResultValid) {
                            switch (result.Tag) {
                                case "amfxmeta":
                                    // Once a header exists, a refusal is reported as an outdated
                                    // version rather than a missing one.
                                    errormessage = "Selected file is specified for a version that is outdated. Please contact the developers for solutions.";
                                    canLoad = ParseMetaData(Reader);
                                    break;
                                case "frames":
                                    if (canLoad) {
                                        // Existing frames are cleared only when a compatible
                                        // frames block arrives, so a refused file leaves the
                                        // current frames in place.
                                        MyParent.paneTimeline.DeleteAllFrames();
                                        MyParent.paneTimeline.LoadFromConfigStream(Reader);

                                        //point to the loaded file
                                        CurrentFullPath = FileName;
                                    }
                                    else
                                        MessageBox.Show((Window)MyParent, errormessage, "ERROR: File Version Incompatible", MessageBoxButton.OK, MessageBoxImage.Error);
                                    break;
                            }

                        }
                    }

                    // Raised whether or not any frames were loaded.
                    InvokeChangedEvent();

                    //close the stream
                    file.Close();

                }
            }

            //hide the loadingoverlay
            MyParent.HideLoadingOverlay();
        }

        /// <summary>
        /// This function checks the meta-data for certain required parameters
        /// </summary>
        /// <param name="Reader"></param>
        /// <returns></returns>
        private bool ParseMetaData(TagReaderDataTypes Reader) {
            //assume invalid file

            bool canLoad = false;

            // Reads until the closing /amfxmeta tag and returns early there. The client and type
            // tags are read and ignored. At end of stream the result so far is returned.
            while (Reader.ReadNextTag()) {
                TagResults results = Reader.Results;
                if (results.ResultValid) {
                    switch (results.Tag) {
                        case "/amfxmeta":
                            return canLoad;
                        case "client":
                            break;
                        case "type":
                            break;
                        case "version":

                            // Versions compare as doubles. A file at 1.2 opens when FILE_VERSION
                            // is 1.3, but a file at 1.4 is refused.
                            double incoming = results.DoubleResult;
                            double currentversion = Convert.ToDouble(MainWindow.FILE_VERSION);

                            // canLoad is only ever set to true here, so one acceptable version tag
                            // is enough even if a newer one follows.
                            if (incoming <= currentversion)
                                canLoad = true;

                            break;

                    }
                }
            }
            return canLoad;
        }

        /// <summary>
        /// This function resets the editor and clears everything
        /// </summary>
        public void New() {
            MyParent.paneTimeline.NewMessage();
            // Clearing the path makes IsSavable false, so the next Save asks for a file name.
            CurrentFullPath = null;
            InvokeChangedEvent();
        }

		/// <summary>
		/// If set in Sign directory deletes the message in the pack directory
		/// </summary>
        private void DeletedPackedMessage(string FullPathofMessage) {

			// test to see if I need to delete the file from pack
			if (MyParent.SignDirectory == null)
				return;

			string packedFullPath = string.Empty;

            // Any failure to delete the packed copy is swallowed, so the save itself still
            // completes.
            try {

				string MessageFileName = System.IO.Path.GetFileName(FullPathofMessage);

				// With SignDirectory "C:\Sign" and message "D:\msgs\hello.amfx" this gives
				// "C:\Sign\pack\hello.amfx".
				packedFullPath = string.Format("{0}\\pack\\{1}", MyParent.SignDirectory, MessageFileName);

                if (System.IO.File.Exists(packedFullPath)) {
                    System.IO.File.Delete(packedFullPath);
                }

            } catch {
            }

        }

	}
}
