/*
 * Builds a new list of seven tag types on each call: a blank entry, then ADDI, DS100, JTRS, MIDS,
 * JMPS and NEWCM.
 */
using System.Collections.Generic;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Contracts.Services;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Core.Services
{
    public class TagTypeService : ITagTypeService
    {
        public List<ITagType> GetTagTypes()
        {
            List<ITagType> tagTypes = new();
            // Tag types carry only a Name and no Id, so entries can be told apart only by their
            // text; the first entry has an empty name.
            TagType temp = new() { Name = ""};
            tagTypes.Add(temp);
            temp = new() { Name = "ADDI"};
            tagTypes.Add(temp);
            temp = new() { Name = "DS100"};
            tagTypes.Add(temp);
            temp = new() { Name = "JTRS"};
            tagTypes.Add(temp);
            temp = new() { Name = "MIDS"};
            tagTypes.Add(temp);
            temp = new() { Name = "JMPS"};
            tagTypes.Add(temp);
            temp = new() { Name = "NEWCM"};
            tagTypes.Add(temp);

            return tagTypes;
        }
    }
}
