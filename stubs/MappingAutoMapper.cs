// Stand-in for the maker's mapping library (Braroro.Elvovia.TC.Libs.Mapping.AutoMapper), over AutoMapper.
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Braroro.Elvovia.TC.Libs.Abstractions.Mapping;

namespace Braroro.Elvovia.TC.Libs.Mapping.AutoMapper
{
    public abstract class MapperConfigBase : Profile, IMapperConfig
    {
        protected MapperConfigBase()
        {
            OnRegisterMappings();
        }

        protected abstract void OnRegisterMappings();
    }

    public class AutoMapperResolver : IMapperResolver
    {
        private readonly IMapper mapper;

        public AutoMapperResolver(IEnumerable<IMapperConfig> mapperConfigs)
        {
            mapper = new MapperConfiguration(cfg => cfg.AddProfiles(mapperConfigs.OfType<Profile>())).CreateMapper();
        }

        public T Map<T>(object source) => mapper.Map<T>(source);
    }
}
