/*
 * Subclasses the typed dataset's location-config row, passing the row builder straight to the base
 * constructor.
 */
using System.Data;
using System.Data.OleDb;
using Velsavel.Data.Types;
using Velsavel.Data.Enumerations;

namespace Velsavel.Windows.Aquaflex
{
public class AquaflexAccessConfig : DatabaseDataSet.tblLocationConfigRow
{
    public AquaflexAccessConfig(System.Data.DataRowBuilder rb)
        : base(rb)
    {

    }
}

}
