using System;

namespace Fenleza.Data
{
    /// <summary>
    /// The kind of master database the data comes from.
    /// </summary>
    public enum PAMVersion { FSL, PAMCentral, PAMAccess, PAMAccessMulticlient, MTE, EE, PAM8, PAM8MultiClient };

    /// <summary>
    /// Consumables.Type codes of PAM.
    /// </summary>
    public enum DBPAMConType { ctFert = 1, ctChem = 2, ctIsNutrient = 9 };

    /// <summary>
    /// Consumables.ChemType codes of PAM: the column's first letter; '?' when it is empty.
    /// </summary>
    public enum DBChemType
    {
        cCTNone = '?',
        cCTAdjuvant = 'A',
        cCTDefoliant = 'D',
        cCTFungicide = 'F',
        cCTRegulator = 'G',
        cCTHerbicide = 'H',
        cCTInsecticide = 'I',
        cCTFertiliser = 'N',
        cCTOrganic = 'M',
        cCTSprayingOil = 'O',
        cCTRodenticide = 'R',
        cCTSeedDressing = 'S',
        cCTAttractant = 'T',
        cCTWettingAgent = 'W'
    };

    public enum DBVRTConType { ctVRTFert, ctVRTChem };

    /// <summary>
    /// PAM unit codes, in the order DBUnits.GetUOM lists them.
    /// </summary>
    public enum DBUOMType
    {
        unUndefined, unGrams, unKilograms, unTonnes, unMilligrams, unMilliLitres, unLitres,
        unSqMetres, unHectares, unCentimeters, unMetres, unKilometres, unEach, unHead, unPlants,
        unPounds, unTons, unOunces, unGallons, unAcres, unInches, unFeet, unYards, unMiles, unMM,
        unMMPerHa, unInPerAc, unKiloLitres, unMegaLitres, unBales, unPints, unQuarts, un1000Seeds,
        unCubicMetres, unFluidOunceUS, unFluidOunceUK, unBales_Imperial, unSqFeet, unSqYard, unSqInch
    };
}
