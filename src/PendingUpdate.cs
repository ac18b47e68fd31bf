/*
 * Records a new string value for a named field of a Contenu, together with the time that change
 * was created.
 */
using System;

namespace MivaTec
{
    public class PendingUpdate
    {
        public string Field { get; set; }

        public string NewValue { get; set; }

        public Contenu Contenu { get; set; }

        public DateTime CreationDate { get; set; }

        public PendingUpdate(string field, string newValue, Contenu contenu, DateTime creationDate)
        {
            Field = field;
            NewValue = newValue;
            Contenu = contenu;
            CreationDate = creationDate;
        }
    }
}
