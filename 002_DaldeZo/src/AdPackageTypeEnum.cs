/*
 * Ad package kinds, with None as the zero default value.
 */
using DaldeZo;
using UnityEngine;

public enum AdPackageTypeEnum
{
	None,
	CityPangle,
	CityTotal,
	SpringTotal,
	CityGoogle
}
