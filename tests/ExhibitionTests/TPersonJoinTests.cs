using System;
using System.Data;
using System.Reflection;
using CommonBasic.Data;
using RenroRen.Business.Person;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>TPersonJoin's jobs (registrations), with TPersonJoinProject, TSchedule, TPotentialVisitor and TVisSetAvailable.</summary>
    public class TPersonJoinTests
    {
        /// <summary>A search filter: every string field blank, as the search pages post it.</summary>
        public static TPersonJoin BlankFilter()
        {
            TPersonJoin p = new TPersonJoin();
            foreach (FieldInfo f in typeof(TPersonJoin).GetFields())
                if (f.FieldType == typeof(string) && f.Name != "TableName" && f.Name != "DatabaseColVsFieldName" && f.Name != "IdColumnName" && f.Name != "ElseString")
                    f.SetValue(p, "");
            return p;
        }
    }
}
