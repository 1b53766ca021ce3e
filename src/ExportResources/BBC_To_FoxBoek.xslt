<?xml version="1.0" encoding="utf-8"?>
<!-- Turns an exported invoice file into one claim import document: one Vordering per Factuur. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:f="http://www.cipal.be/1.0/uitgaandefactuur"
                xmlns="http://schaubroeck.be/boekhouding/facturatie/vordering_import/0100"
                exclude-result-prefixes="f">
  <xsl:output method="xml" indent="yes"/>
  <xsl:param name="toepassing"/>
  <xsl:param name="locatie"/>
  <xsl:param name="tijdstip"/>

  <xsl:template match="/">
    <VorderingImport toepassing="{$toepassing}" locatie="{$locatie}" tijdstip="{$tijdstip}">
      <xsl:for-each select="*/f:Factuur">
        <Vordering>
          <Naam>
            <!-- An empty name fails the schema's length limit, so validation names the invoice. -->
            <xsl:choose>
              <xsl:when test="normalize-space(f:Naam) = ''">Opgepast, naam niet gevonden voor <xsl:value-of select="f:OGM"/></xsl:when>
              <xsl:otherwise><xsl:value-of select="f:Naam"/></xsl:otherwise>
            </xsl:choose>
          </Naam>
          <OGM><xsl:value-of select="f:OGM"/></OGM>
          <Bedrag><xsl:value-of select="f:Bedrag"/></Bedrag>
        </Vordering>
      </xsl:for-each>
    </VorderingImport>
  </xsl:template>
</xsl:stylesheet>
