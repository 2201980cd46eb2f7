/*
 * Moves one matched file to the folder and name that GetInfo proposed, reporting progress and
 * errors through the FileData's Status and Description. Missing target folders are created. An
 * existing target is either deleted or blocks the move, depending on OverwriteFiles. After a
 * successful move, the source folder can be removed if it is left empty.
 */
using System;

using System.IO;

namespace Series_Manager
{
    class ProcessMove
    {
        public void MoveFile(FileData InputData)
        {

            try
            {

                InputData.Status = "Loading";
                // NewFilePath normally ends with a backslash from Reformat, and Path.Combine joins
                // it with the name either way.
                string NewFilePathAndName = Path.Combine(InputData.NewFilePath, InputData.NewFileName);

                if (!File.Exists(InputData.FileFullPath))
                {
                    InputData.Status = "Failed";
                    InputData.Description = "Unable to move file: File does not exist!";
                    return;
                }

                if (!Directory.Exists(InputData.NewFilePath))
                {
                    Directory.CreateDirectory(InputData.NewFilePath);
                }


                
                if (File.Exists(NewFilePathAndName))
                {
                    // The target is already this file (Windows paths ignore case), so a delete
                    // here would destroy the only copy.
                    if (string.Equals(NewFilePathAndName, InputData.FileFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        // This branch also takes a new name that differs from the old one only in
                        // letter case, so such a rename is left undone.
                        InputData.Status = "Moved";
                        InputData.Description = "No moving necessary";
                        return;
                    }
                    else if (Program.Settings.OverwriteFiles)
                    {
                        File.Delete(NewFilePathAndName);
                    }
                    else
                    {
                        InputData.Status = "Failed";
                        InputData.Description = "Unable to move file: File already exists!";
                        return;
                    }

                }

                // Any exception from the checks, folder creation, delete or move lands in the
                // catch below, which marks the file Failed and skips the folder cleanup.
                File.Move(InputData.FileFullPath, NewFilePathAndName);

                InputData.Status = "Moved";
                InputData.Description = "Moved successfully";

            }
            catch (Exception ex)
            {
                InputData.Status = "Failed";
                InputData.Description = "Unable to move file: " + ex.Message;
                return;
            }

            if (Program.Settings.DeleteEmptyDirectories)
            {
                try
                {

                    // Only the folder the file came from is checked, not its parents. Errors are
                    // ignored, so cleanup never changes the Moved status.
                    if (Directory.GetFiles(InputData.FilePath).Length == 0 && Directory.GetDirectories(InputData.FilePath).Length == 0)
                    {
                        Directory.Delete(InputData.FilePath);
                    }

                }
                catch (Exception)
                {

                }
            }



        }

    }
}
