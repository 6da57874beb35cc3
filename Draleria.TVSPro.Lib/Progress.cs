using System;

namespace Draleria.TVSPro.Lib
{
    /// <summary>
    /// Klasse für die Statusmeldungen als Argument im Kopieren und
    /// in anderen lange dauernden Vorgängen.
    /// </summary>
    public delegate void StatusCallback(Progress progress);

    /// <summary>
    /// Die Klasse Progress enthält Informationen zum Fortschritt bei
    /// länger dauernden Vorgängen.
    /// </summary>
    public class Progress
    {
        #region constructor
        /// <summary>
        /// May be null; SetStatus then only updates the fields.
        /// </summary>
        private readonly StatusCallback callback;

        public Progress(StatusCallback callback)
        {
            this.callback = callback;
        }
        #endregion

        #region members
        /// <summary>
        /// aktueller Task für Status-Informationen an GUI
        /// </summary>
        public string CurrentTaskId { get; set; }

        /// <summary>
        /// Anzahl Gesamtschritte für Progressbar
        /// </summary>
        public Int32 StepsTotal { get; set; }

        /// <summary>
        /// Anzahl erledigte Schritte für Progressbar
        /// </summary>
        public Int32 StepsDone { get; set; }

        /// <summary>
        /// Anzahl Aktionen auf Source
        /// </summary>
        public string Param1 { get; set; }

        /// <summary>
        /// Anzahl Aktionen auf Destination
        /// </summary>
        public string Param2 { get; set; }
        #endregion

        /// <summary>
        /// Neuer Status für die Progressbar wird direkt übergeben.
        /// </summary>
        public void SetStatus(string taskId, int param1, int param2, int steps)
        {
            // Both overloads replace all status fields on every call, so nothing from an earlier
            // call survives except StepsDone.
            CurrentTaskId = taskId;
            Param1 = param1.ToString();
            Param2 = param2.ToString();
            // StepsDone is a running total and steps is added to it. For example, calls with 2 and
            // then 3 leave StepsDone at 5.
            StepsDone += steps;

            // The callback runs synchronously on the caller's thread and gets this same instance,
            // so it sees the values just set.
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Neuer Status für Prograssbar. Der gewünschte Text der rechts in
        /// der Progressbar angezeigt wird muss übergeben werden.
        /// </summary>
        public void SetStatus(string taskId, string param, int steps)
        {
            CurrentTaskId = taskId;
            Param1 = param;
            // Clears Param2 so a receiver can tell this free-text form from the two-count form.
            Param2 = null;
            StepsDone += steps;

            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
