/*
 * Creates or updates a scenario's Excel task sheet under StreamingAssets/Scenarios, named after
 * the scenario ID. GenerateExcel marks rows whose ID no longer matches a step and appends rows for
 * steps that have none. It then writes a Buffer row after the last one and stores each step's
 * zero-padded index in column C before saving over the file. _tableRowCount carries the row count
 * between these passes and IsStepInTable.
 */
using System.IO;
using OfficeOpenXml;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.Framework.ScenarioSystem
{
    public class TaskListExcelGenerator : SerializedMonoBehaviour
    {
        [SerializeField]
        private IScenarioPlayer _scenarioPlayer = null;

        private int _tableRowCount;

        public void GenerateExcel()
        {
            if (!Directory.Exists(Application.streamingAssetsPath + "/Scenarios"))
                Directory.CreateDirectory(Application.streamingAssetsPath + "/Scenarios");

            ExcelPackage package = new ExcelPackage();
            string path = Application.streamingAssetsPath + "/Scenarios/" + _scenarioPlayer.ID + ".xlsx";
            ExcelWorksheet table = null;
            FileStream stream = null;
            if (File.Exists(path))
            {
                stream = new FileStream(path, FileMode.Open);
                package.Load(stream);

                table = package.Workbook.Worksheets["Sheet1"];
            }
            else
            {
                table = package.Workbook.Worksheets.Add("Sheet1");
            }

            //Ajuste largueur
            var drawing = table.Drawings["0"];
            table.Column(1).Width = 60;
            table.Column(2).Width = 60;
            table.Column(4).Width = 100;

            // _tableRowCount becomes the first row with an empty column A. Rows 1 to
            // _tableRowCount - 1 hold existing IDs, and new IDs are written from there.
            _tableRowCount = 0;
            for (int i = 1; i <= table.Cells.Rows; i++)
            {
                if (string.IsNullOrEmpty(table.Cells[i, 1].Text))
                {
                    _tableRowCount = i;
                    break;
                }
            }

            for (int i = 1; i < _tableRowCount; i++)
            {
                string cellText = table.Cells[i, 1].Text;

                // A row matches a step by its exact ID or by the ID with a leading #. Unmatched
                // rows are renamed, not deleted, so their column B texts remain.
                if (!_scenarioPlayer.ScenarioStepList.Exists(x => x.ID == cellText) &&
                    !_scenarioPlayer.ScenarioStepList.Exists(x => "#" + x.ID == cellText))
                {
                    table.SetValue(i, 1, "NOT_FOUND_" + cellText);
                }
            }


            for (int i = 0; i < _scenarioPlayer.ScenarioStepList.Count; i++)
            {
                // IsStepInTable also scans rows appended in this loop, so a step ID repeated in
                // the scenario gets a single row.
                if (IsStepInTable(table, _scenarioPlayer.ScenarioStepList[i].ID) == false)
                {
                    table.SetValue(_tableRowCount, 1, _scenarioPlayer.ScenarioStepList[i].ID);
                    _tableRowCount++;
                }
            }

            table.SetValue(_tableRowCount, 1, "Buffer");

            for (int i = 0; i < _scenarioPlayer.ScenarioStepList.Count; i++)
            {
                int pos = -1;

                for (int j = 1; j <= _tableRowCount; j++)
                {
                    if (table.Cells[j, 1].Text == _scenarioPlayer.ScenarioStepList[i].ID ||
                        table.Cells[j, 1].Text == "#" + _scenarioPlayer.ScenarioStepList[i].ID)
                    {
                        pos = j;
                        break;
                    }
                }

                if (pos != -1)
                {
                    // Column C gets the step's position; for example, step 7 becomes 007. Only the
                    // first matching row is updated.
                    table.SetValue(pos, 3, i.ToString("000"));
                }
            }


            if (File.Exists(path))
            {
                // The existing file is truncated before writing, so no leftover bytes from a
                // longer old workbook remain.
                stream.SetLength(0);
                package.SaveAs(stream);
            }
            else
            {
                using (var output = new FileStream(path, FileMode.Create))
                    package.SaveAs(output);
            }


            package.Stream.Close();
            stream?.Close();
        }

        bool IsStepInTable(ExcelWorksheet table, string stepID)
        {
            for (int i = 1; i <= _tableRowCount; i++)
            {
                if (table.Cells[i, 1].Text == stepID || table.Cells[i, 1].Text == "#" + stepID)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
