/*
 * Loads a scenario's task texts and media from an Excel workbook into a dictionary keyed by step
 * ID. The constructor reads Sheet1 row by row. Column A is the key, B the text, E an icon image,
 * and D either an image or an mp4 video. Media files are looked up in an Images folder beside the
 * workbook. TaskData is the plain record that each row fills.
 */
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;
using UnityEngine;

namespace BrivaTec.Framework.ScenarioSystem.TaskList
{
    public class ExcelTaskListDataProvider : ITaskListDataProvider
    {
        public Dictionary<string, TaskData> TaskDataDictionary { get; private set; } =
            new Dictionary<string, TaskData>();

        public ExcelTaskListDataProvider(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                var package = new ExcelPackage(stream);
                var table = package.Workbook.Worksheets["Sheet1"];

                int i = 1;
                // Reading stops at the first row whose column A is empty, so a blank row ends the
                // list even if more rows follow it.
                while (!string.IsNullOrEmpty(table.Cells[i, 1].Text))
                {
                    var data = new TaskData();
                    // Dictionary.Add throws on a repeated ID, so each column A value must be
                    // unique in the sheet.
                    TaskDataDictionary.Add(table.Cells[i, 1].Text, data);
                    data.text = table.Cells[i, 2].Text;

                    if (!string.IsNullOrEmpty(table.Cells[i, 5].Text))
                    {
                        // LoadImage replaces the 50 by 50 placeholder size with the file's own
                        // dimensions. The sprite covers the whole texture, with its pivot at the
                        // bottom-left corner.
                        Texture2D myTexture2D = new Texture2D(50, 50);
                        string fileName =
                            Path.GetDirectoryName(filePath) + "/Images/" + table.Cells[i, 5].Text;

                        if (!File.Exists(fileName))
                        {
                            Debug.LogError("Couldn't find media " + fileName);
                        }
                        else
                        {
                            myTexture2D.LoadImage(File.ReadAllBytes(fileName));

                            data.icon = Sprite.Create(myTexture2D,
                                new Rect(0, 0, myTexture2D.width,
                                    myTexture2D.height), new Vector2(0, 0));
                        }
                    }

                    // Every branch advances i. When media is missing, the error is logged and the
                    // row keeps whatever text and icon it already has.
                    if (string.IsNullOrEmpty(table.Cells[i, 4].Text))
                    {
                        i++;
                        continue;
                    }
                    else
                    {
                        string fileName =
                            Path.GetDirectoryName(filePath) + "/Images/" + table.Cells[i, 4].Text;
                        
                        if (!File.Exists(fileName))
                        {
                            Debug.LogError("Couldn't find media " + fileName);
                            i++;
                            continue;
                        }

                        // Only the .mp4 ending, matched case-sensitively, selects video; any other
                        // file is decoded as an image.
                        if (fileName.EndsWith(".mp4"))
                        {
                            data.videoURL = fileName;
                        }
                        else
                        {
                            Texture2D myTexture2D = new Texture2D(50, 50);
                            myTexture2D.LoadImage(File.ReadAllBytes(fileName));

                            data.image = Sprite.Create(myTexture2D,
                                new Rect(0, 0, myTexture2D.width,
                                    myTexture2D.height), new Vector2(0, 0));
                        }

                        i++;
                    }
                }
            }
        }
    }

    public class TaskData
    {
        public string text;
        public Sprite image;
        public Sprite icon;
        public string videoURL;
    }
}
