/*
 * Holds a table's column definitions as one object array, filled from the constructor arguments in
 * their order; one holder takes 22 columns and the other 19.
 */
namespace zenririx.SPNotifications.DataAccess.Migrations
{
    /// <summary>
    /// The 22 columns of a table built by <see cref="AddedIsDeletedColumn"/>'s column factories, in order.
    /// </summary>
    internal sealed class MetadataInheritancesColumns<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18, T19, T20, T21, T22>
    {
        /// <summary>
        /// Each argument keeps its type only until it is stored, so a value read from Columns is a
        /// plain object that must be cast back, e.g. Columns[0] to T1.
        /// </summary>
        public MetadataInheritancesColumns(T1 column1, T2 column2, T3 column3, T4 column4, T5 column5, T6 column6, T7 column7, T8 column8, T9 column9, T10 column10, T11 column11, T12 column12, T13 column13, T14 column14, T15 column15, T16 column16, T17 column17, T18 column18, T19 column19, T20 column20, T21 column21, T22 column22)
        {
            Columns = new object[] { column1, column2, column3, column4, column5, column6, column7, column8, column9, column10, column11, column12, column13, column14, column15, column16, column17, column18, column19, column20, column21, column22 };
        }

        /// <summary>
        /// The length always matches the constructor's argument count, here 22.
        /// </summary>
        public object[] Columns { get; }
    }

    /// <summary>
    /// The 19 columns of a table built by <see cref="AddedIsDeletedColumn"/>'s column factories, in order.
    /// </summary>
    internal sealed class ScheduledActionsColumns<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14, T15, T16, T17, T18, T19>
    {
        /// <summary>
        /// The same positional rule applies: column1 ends up at Columns[0] and column19 at
        /// Columns[18].
        /// </summary>
        public ScheduledActionsColumns(T1 column1, T2 column2, T3 column3, T4 column4, T5 column5, T6 column6, T7 column7, T8 column8, T9 column9, T10 column10, T11 column11, T12 column12, T13 column13, T14 column14, T15 column15, T16 column16, T17 column17, T18 column18, T19 column19)
        {
            Columns = new object[] { column1, column2, column3, column4, column5, column6, column7, column8, column9, column10, column11, column12, column13, column14, column15, column16, column17, column18, column19 };
        }

        public object[] Columns { get; }
    }
}
