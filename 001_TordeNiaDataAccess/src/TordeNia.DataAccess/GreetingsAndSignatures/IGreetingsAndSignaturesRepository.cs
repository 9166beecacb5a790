/*
 * Reads all greetings and signatures in one call and changes them one at a time. Greetings and
 * signatures each get add, update by id, update by type and delete by id, and every change returns
 * an UpdateSignatureOrGreetingResult.
 */
using System.Threading.Tasks;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public interface IGreetingsAndSignaturesRepository
    {
        Task<GetGreetingsAndSignaturesResult> GetGreetingsAndSignatures();
        Task<UpdateSignatureOrGreetingResult> AddGreeting(UpdateSignatureOrGreetingRequest request);
        Task<UpdateSignatureOrGreetingResult> UpdateGreeting(int greetingId, UpdateSignatureOrGreetingRequest request);
        /// <summary>
        /// Takes no id, unlike UpdateGreeting; only the request is passed, so the target has to be
        /// found from its contents.
        /// </summary>
        Task<UpdateSignatureOrGreetingResult> UpdateGreetingByType(UpdateSignatureOrGreetingRequest request);
        Task<UpdateSignatureOrGreetingResult> DeleteGreeting(int greetingId);
        Task<UpdateSignatureOrGreetingResult> AddSignature(UpdateSignatureOrGreetingRequest request);
        Task<UpdateSignatureOrGreetingResult> UpdateSignature(int signatureId, UpdateSignatureOrGreetingRequest request);
        Task<UpdateSignatureOrGreetingResult> UpdateSignatureByType(UpdateSignatureOrGreetingRequest request);
        Task<UpdateSignatureOrGreetingResult> DeleteSignature(int signatureId);
    }
}
