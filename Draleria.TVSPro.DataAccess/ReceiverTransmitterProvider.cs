/*
 * Reads receiver–transmitter binding rows for one transmitter or for one receiver. Each read
 * eager-loads the entity on the other side of each binding, so it can be read after the context is
 * disposed. Each call uses its own connection and context, and the results are returned as
 * ObservableCollections.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Draleria.TVSPro.DTO;
using System.Data.Linq;

namespace Draleria.TVSPro.DataAccess
{
    public class ReceiverTransmitterProvider
    {
        public static ObservableCollection<ReceiversTransmitters> GetReceiverTransmitterBindingsByTransmitterId(int transmitterId)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var options = new DataLoadOptions();
                options.LoadWith<ReceiversTransmitters>(rt => rt.Receivers);
                
                tvs.LoadOptions = options;
                // The SQL generated for this query is written to the console.
                tvs.Log = Console.Out;

                // The inner join keeps only bindings whose receiver row exists, so a binding with
                // a ReceiverID that matches no receiver is left out.
                var query = from rt in tvs.ReceiversTransmitters
                            join r in tvs.Receivers
                            on rt.ReceiverID equals r.ID
                            where rt.TransmitterID == transmitterId
                            select rt;

                return new ObservableCollection<ReceiversTransmitters>(query.ToList());
            }
        }

        public static ObservableCollection<ReceiversTransmitters> GetReceiverTransmitterBindingsByReceiverId(int receiverId)
        {
            using (var connection = DataProviderBase.GetConnection())
            using (var tvs = new Draleria.TVSPro.DTO.Tvs(connection))
            {
                var options = new DataLoadOptions();
                options.LoadWith<ReceiversTransmitters>(rt => rt.Transmitters);

                tvs.LoadOptions = options;

                // There is no join here, so every binding with this ReceiverID is returned, each
                // with its Transmitters loaded through the options above.
                var query = tvs.ReceiversTransmitters.Where(rt => rt.ReceiverID == receiverId);

                return new ObservableCollection<ReceiversTransmitters>(query.ToList());
            }
        }   
    }
}
